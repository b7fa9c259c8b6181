/*
 * Answers a server-check action with a ServerCheck result whose Return is "Ok", without reading
 * the action or touching any state.
 */
namespace com.fenbenix.td.logic
{
    using com.fenbenix.td.transaction;
    using com.fenbenix.td.utils;

    public class ServerCheckActionProcessor : IActionProcessor
    {
        #region IActionProcessor Members

        public object Process( ServerAction action )
        {
            var result = new ReturnActionResult
                         {
                             Type = ServerActionTypes.ServerCheck,
                             Return = "Ok"
                         };
            return result;
        }

        #endregion
    }
}
