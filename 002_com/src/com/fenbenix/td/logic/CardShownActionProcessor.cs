/*
 * Persists only the CurrentCollection part of the profile and returns an empty CardShown result;
 * the action's content is not read.
 */
using com.fenbenix.td.transaction;

namespace com.fenbenix.td.logic
{
    public class CardShownActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {   
            ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.CurrentCollection);

            return new ReturnActionResult
            {
                Type = ServerActionTypes.CardShown,
                Return = string.Empty
            };

        }
    }
}
