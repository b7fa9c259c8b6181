/*
 * Clears one kind of pending loot from the current profile and saves the main profile part: the
 * daily and preorder complete actions clear their own loot, and every other action type clears the
 * general loot.
 */
using com.fenbenix.td.transaction;

namespace com.fenbenix.td.logic
{
    public class LootCompleteActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            if (action.Type == ServerActionTypes.DailyComplete)
            {
                ProfileManager.Instance.Profile.Daily = null;
            }
            else if (action.Type == ServerActionTypes.PreorderComplete)
            {
                ProfileManager.Instance.Profile.Preorder = null;
            }
            else
            {
                ProfileManager.Instance.Profile.Loot = null;
            }

            ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);

            return new ReturnActionResult() { Type = action.Type };
        }
    }
}
