/*
 * Fuses source cards into a target card. The fuse power of each consumed source raises the
 * target's fuse level up to its rarity cap. The result is a clone with a new id, placed in
 * BufferCollection, while the target and the consumed sources leave the collection and the decks.
 * The price depends on how many sources were consumed and is taken from Silver.
 * ForgeHelper.GetFuseForecastCard repeats the level loop, so the preview matches only while both
 * stay alike. Exceptions inside the notification lock come back as an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.transaction;
using com.fenbenix.td.model;
using com.fenbenix.td.core;
using UnityEngine;

namespace com.fenbenix.td.logic
{
    public class FuseCardActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            FuseAction fuseAction = action as FuseAction;
            ReturnActionResult returnActionResult =
                new ReturnActionResult { Type = ServerActionTypes.FuseCard, Return = string.Empty };

            if (fuseAction != null)
            {
                ProfileManager.Instance.Profile.LockNotification();
                
                try
                {
                    ProfileParts savedParts = ProfileParts.Main
                                            | ProfileParts.CurrentCollection
                                            | ProfileParts.BufferCollection;

                    Card card;
                    Card targetCard = ProfileManager.Instance.Profile.CurrentCollection[fuseAction.TargetId];
                    float fusePower = 0;
                    float levelByFusePower = 0;
                    List<Card> srcCards = new List<Card>();

                    // Sources are read in the action's order. Once the cap is hit the loop stops,
                    // so later ids are neither charged nor removed and stay in the collection.
                    foreach (string sourceId in fuseAction.SourceIds)
                    {
						card = ProfileManager.Instance.Profile.CurrentCollection[sourceId];
                        fusePower += card.Params.FusePower;
                        srcCards.Add(ProfileManager.Instance.Profile.CurrentCollection[sourceId]);

                        levelByFusePower = targetCard.Params.GetLevelByAddFusePower(fusePower);

                        if (levelByFusePower >= targetCard.Params.RaritySetting.levelLimit)
                        {
                            levelByFusePower = targetCard.Params.RaritySetting.levelLimit;
                            break;
                        }

                    }

                    Card newLevelCard = targetCard.Clone() as Card;
                    newLevelCard.Id = System.Guid.NewGuid().ToString();
                    // An empty source list leaves the new fuse level at 0.
                    newLevelCard.FuseLevel = levelByFusePower;
                    newLevelCard.Status = 1;

                    // GetFusePrice takes the count of consumed sources, not the count of all ids
                    // sent.
                    int price = targetCard.Params.GetFusePrice(srcCards.Count);

                    ProfileManager.Instance.Profile.Silver -= price;

                    for (int i = 0; i < srcCards.Count; i++)
                    {
                        card = srcCards[i];

                        // When a consumed source was in a deck, the first other collection card
                        // with the same Key, if there is one, is added to the deck. The search
                        // runs before the source is removed, so its own Id is excluded by the
                        // filter.
                        if (ProfileHelper.TryRemoveCardFromDeck(card, ProfileManager.Instance.Profile))
                        {
                            savedParts |= card.Params.Category == CardCategories.Tower ? ProfileParts.TowerDeck : ProfileParts.MagicDeck;
                            Card srcCard = ProfileManager.Instance.Profile.CurrentCollection.Values.FirstOrDefault(c => c.Key == card.Key && c.Id != card.Id);
                            if (srcCard != null)
                            {
                                ProfileHelper.TryAddToDeck(srcCard, ProfileManager.Instance.Profile);
                            }
                        }

                        ProfileManager.Instance.Profile.CurrentCollection.Remove(srcCards[i].Id);
                    }

                    // The target is removed from the decks after the sources, and no replacement
                    // is searched for it.
                    if (ProfileHelper.TryRemoveCardFromDeck(targetCard, ProfileManager.Instance.Profile))
                    {
                        savedParts |= targetCard.Params.Category == CardCategories.Tower ? ProfileParts.TowerDeck : ProfileParts.MagicDeck;
                    }

                    ProfileManager.Instance.Profile.CurrentCollection.Remove(targetCard.Id);
                    ProfileManager.Instance.Profile.BufferCollection.Add(newLevelCard.Id, newLevelCard);
						
                    ProfileStorage.Instance.SaveCurrentProfile(savedParts);

                    returnActionResult.Return = newLevelCard.Id;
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
