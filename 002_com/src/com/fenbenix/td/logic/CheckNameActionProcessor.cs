/*
 * Answers every CheckName action with an empty result and no error, without looking at the action
 * or the profile.
 */
using com.fenbenix.td.transaction;

namespace com.fenbenix.td.logic
{
    public class CheckNameActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {   
            return new ReturnActionResult
            {
                Type = ServerActionTypes.CheckName,
                Return = string.Empty
            };
            
        }
    }
}
