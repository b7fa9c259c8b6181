/*
 * Collects every card of one pending loot into the current profile, then clears that loot and
 * saves the changed profile parts; the action type selects daily, preorder or general loot.
 */
using System;

using com.fenbenix.td.transaction;
using com.fenbenix.td.model;

namespace com.fenbenix.td.logic
{
    public class LootTakeAllActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            var result = new ReturnActionResult() { Type = action.Type };

            // Starts at the main part; CollectCard may widen it by reference, and the final value
            // is what gets saved.
            ProfileParts changeParts = ProfileParts.Main;
            Loot loot;
            if (action.Type == ServerActionTypes.DailyTakeAll)
            {
                loot = ProfileManager.Instance.Profile.Daily;
            }
            else if (action.Type == ServerActionTypes.PreorderTakeAll)
            {
                loot = ProfileManager.Instance.Profile.Preorder;
            }
            else
            {
                loot = ProfileManager.Instance.Profile.Loot;
            }

            if (loot != null)
            {
                // Notifications stay locked while cards are collected and are unlocked in finally,
                // even when collection fails.
                ProfileManager.Instance.Profile.LockNotification();
                try
                {
                    foreach (var card in loot.Cards.Values)
                    {
                        ProfileHelper.CollectCard(card, ProfileManager.Instance.Profile, ref changeParts);
                    }

                    if (action.Type == ServerActionTypes.DailyTakeAll)
                    {
                        ProfileManager.Instance.Profile.Daily = null;
                    }
                    else if (action.Type == ServerActionTypes.PreorderTakeAll)
                    {
                        ProfileManager.Instance.Profile.Preorder = null;
                    }
                    else
                    {
                        ProfileManager.Instance.Profile.Loot = null;
                    }

                    ProfileStorage.Instance.SaveCurrentProfile(changeParts);
                }
                catch (Exception ex)
                {
                    // On failure the loot is not cleared and nothing is saved here; cards
                    // collected before the failure are not undone.
                    result.Error = new ServerError() { Id = 666, Message = ex.Message };
                }
                finally
                {
                    ProfileManager.Instance.Profile.UnlockNotification(true);
                }
            }
            else
            {
                result.Error = new ServerError() { Id = 500, Message = "Loot not faound" };
            }

            return result;
        }
    }
}
