/*
 * Evolves two collection cards into a new one: a clone of the first with a fresh id, the higher
 * fuse level of the two and a combined evolution level. Both source cards leave any deck and the
 * current collection, and the evolution price is taken from Silver. The new card goes into
 * BufferCollection and its id is returned. ForgeHelper.GetEvolForecastCard computes the same
 * numbers, so the preview matches only while both stay alike.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;
using com.fenbenix.td.model;
using UnityEngine;

namespace com.fenbenix.td.logic
{
    public class EvolCardActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            EvolutionAction evolAction = action as EvolutionAction;
            ReturnActionResult returnActionResult =
                new ReturnActionResult { Type = ServerActionTypes.EvolCard, Return = string.Empty };

            if (evolAction != null)
            {
                ProfileManager.Instance.Profile.LockNotification();
                
                try
                {
                    ProfileParts savedParts = ProfileParts.Main
                                            | ProfileParts.CurrentCollection
                                            | ProfileParts.BufferCollection;

                    Card firstCard = ProfileManager.Instance.Profile.CurrentCollection[evolAction.FirstId];
                    Card secondCard = ProfileManager.Instance.Profile.CurrentCollection[evolAction.SecondId];
                    Card targetCard = firstCard.Clone() as Card;
                    targetCard.FuseLevel = firstCard.FuseLevel > secondCard.FuseLevel ? firstCard.FuseLevel : secondCard.FuseLevel;
                    targetCard.Id = System.Guid.NewGuid().ToString();
                    // Evolution levels are added and clamped to 1..3: 1 and 1 give 2, and 1 and 2
                    // give 3. 2 and 2 give 4, which is stored as 3, and that pair also receives
                    // the forge's twoOnTwoEvolution bonus.
                    targetCard.EvolLevel = Mathf.Clamp(firstCard.EvolLevel + secondCard.EvolLevel, 1, 3);
                    if (firstCard.EvolLevel == 2 && secondCard.EvolLevel == 2)
                    {
                        targetCard.EvolBonus = targetCard.Params.ForgeParams.twoOnTwoEvolution;
                    }
                    targetCard.Status = 1;

                    // The price is read from the new card, so it depends on the combined evolution
                    // level and not on either source card's level.
                    int price = targetCard.Params.GetEvolPrice();

                    if (ProfileHelper.TryRemoveCardFromDeck(firstCard, ProfileManager.Instance.Profile))
                    {
                        // A card found in a deck adds TowerDeck for a tower card, or MagicDeck for
                        // any other category, to the saved parts.
                        savedParts |= firstCard.Params.Category == CardCategories.Tower ? ProfileParts.TowerDeck : ProfileParts.MagicDeck;
                    }
                    if (ProfileHelper.TryRemoveCardFromDeck(secondCard, ProfileManager.Instance.Profile))
                    {
                        savedParts |= secondCard.Params.Category == CardCategories.Tower ? ProfileParts.TowerDeck : ProfileParts.MagicDeck;
                    }

                    ProfileManager.Instance.Profile.CurrentCollection.Remove(firstCard.Id);
                    ProfileManager.Instance.Profile.CurrentCollection.Remove(secondCard.Id);
                    ProfileManager.Instance.Profile.Silver -= price;
                    // The new card goes to BufferCollection, not CurrentCollection, under its new
                    // Guid id.
                    ProfileManager.Instance.Profile.BufferCollection.Add(targetCard.Id, targetCard);
						
                    ProfileStorage.Instance.SaveCurrentProfile(savedParts);

                    returnActionResult.Return = targetCard.Id;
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
                returnActionResult.Error = new ServerError { Id = 101, Message = "Incorrect type of request" };
            }

            return returnActionResult;
        }
    }
}
