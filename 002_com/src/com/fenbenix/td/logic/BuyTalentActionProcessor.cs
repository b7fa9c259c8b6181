/*
 * Buys the talent whose key is the action's parameter: it deducts the price, sets the talent to
 * status 2 and level 1, applies the effect its type calls for and saves the changed parts. A
 * ChangeCardLimit talent recomputes the card limit, and the slot talents append an empty tower or
 * magic deck slot. Every other type bumps the static Card.ParamsVersion counter. The work is
 * bracketed by LockNotification and UnlockNotification, and exceptions come back as an error on
 * the result.
 */
using System;
using com.fenbenix.td.transaction;
using com.fenbenix.td.model;
using com.fenbenix.td.core;

namespace com.fenbenix.td.logic
{
    public class BuyTalentActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            ParamAction paramAction = action as ParamAction;
            ReturnActionResult returnActionResult =
                new ReturnActionResult { Type = action.Type };


            if (paramAction != null)
            {
                Talent talent;

                if (ProfileManager.Instance.Profile.Talents.TryGetValue(paramAction.Param, out talent))
                {
                    ProfileManager.Instance.Profile.LockNotification();

                    try
                    {
                        ProfileHelper.AddMoney(-talent.TalentSL.price, talent.TalentSL.currency, ProfileManager.Instance.Profile);

                        // Status and level are set only after the price is taken, so a throw from
                        // AddMoney leaves the talent unchanged.
                        talent.Status = 2;
                        talent.Level = 1;

                        // Main goes with the money change and Talents with the status change; the
                        // slot cases add their deck flag below.
                        ProfileParts savedParts = ProfileParts.Main | ProfileParts.Talents;

                        switch (talent.TalentSL.type)
                        {
                            case TalentsNameTypes.ChangeCardLimit:
                                // The base limit comes from the global cardsLimit preference and
                                // is modified for this talent type. The int cast then truncates,
                                // so 12.7 becomes 12.
                                float cardsLimit = GlobalPreferences.Instance.GetValue("cardsLimit").ToFloat();
                                cardsLimit = BaseTalent.Instance.ModFloatType(cardsLimit, talent.TalentSL.type, 0);
                                ProfileManager.Instance.Profile.CardLimit = (int)cardsLimit;
                                break;
                            case TalentsNameTypes.Open5TowerSlot:
                            case TalentsNameTypes.Open6TowerSlot:
                            case TalentsNameTypes.Open7TowerSlot:
                                DeckSlot newTowerSlot = new DeckSlot(ProfileManager.Instance.Profile.CurrentCollection);
                                // The new slot's index is the current slot count, so with slots 0
                                // to 4 the new one gets index 5 and the keys stay contiguous. An
                                // empty CardId leaves the slot unfilled.
                                newTowerSlot.Index = ProfileManager.Instance.Profile.TowerDeck.Count;
                                newTowerSlot.CardId = string.Empty;
                                ProfileManager.Instance.Profile.TowerDeck.Add(newTowerSlot.Index, newTowerSlot);
                                savedParts |= ProfileParts.TowerDeck;
                                break;
                            case TalentsNameTypes.Open2MagicSlot:
                            case TalentsNameTypes.Open3MagicSlot:
                                DeckSlot newMagicSlot = new DeckSlot(ProfileManager.Instance.Profile.CurrentCollection);
                                newMagicSlot.Index = ProfileManager.Instance.Profile.MagicDeck.Count;
                                newMagicSlot.CardId = string.Empty;
                                ProfileManager.Instance.Profile.MagicDeck.Add(newMagicSlot.Index, newMagicSlot);
                                savedParts |= ProfileParts.MagicDeck;    
                                break;
                            default:
                                // Other talent types only increment the static Card.ParamsVersion
                                // shared by every card, and save Main and Talents.
                                Card.ParamsVersion += 1;
                                break;
                        }

                        ProfileStorage.Instance.SaveCurrentProfile(savedParts);
                    }
                    catch (Exception ex)
                    {
                        returnActionResult.Error = new ServerError { Id = 666, Message = ex.Message };
                    }
                    finally
                    {
                        ProfileManager.Instance.Profile.UnlockNotification(true);
                    }
                    
                }
                else
                {
                    returnActionResult.Error = new ServerError { Id = 401, Message = "Talent not found" };
                }
            }
            else
            {
                returnActionResult.Error = new ServerError { Id = 101, Message = "Incorrect type of request" };
            }

            return returnActionResult;
        }
    }
}
