/*
 * Buys a card from the general or personal shop, picked by the action's type, by charging its shop
 * price, collecting it into the profile and saving the changed profile parts. Every step after the
 * lookup runs between LockNotification and UnlockNotification. An exception becomes an error on
 * the returned result instead of escaping, and steps done before the throw are not undone here.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.transaction;
using com.fenbenix.td.model;

namespace com.fenbenix.td.logic
{
    public class BuyCardActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            ParamAction paramAction = action as ParamAction;
            ReturnActionResult returnActionResult =
                new ReturnActionResult { Type = action.Type, Return = string.Empty };


            if (paramAction != null)
            {
                Card card = null;
                ProfileParts savedParts = ProfileParts.None;

                // Only BuyCard and BuyPersonalCard pick a shop. Any other type leaves card null
                // and falls through to the not-found error.
                if (action.Type == ServerActionTypes.BuyCard)
                {
                    ProfileManager.Instance.Profile.GeneralShop
                        .TryGetValue(paramAction.Param, out card);
                }
                else if (action.Type == ServerActionTypes.BuyPersonalCard)
                {
                    ProfileManager.Instance.Profile.PersonalShop
                        .TryGetValue(paramAction.Param, out card);
                }

                if (card != null)
                {
                    ProfileManager.Instance.Profile.LockNotification();
                    
                    try
                    {
						// A personal-shop card whose CardSL.isCollect is set is taken out of the
						// personal shop, so it is no longer listed there.
						if (action.Type == ServerActionTypes.BuyPersonalCard && card.Params.CardSL.isCollect)
						{
							ProfileManager.Instance.Profile.PersonalShop.Remove(card.Id);
							savedParts |= ProfileParts.PersonalShop;
						}

                        // Passing the negated price makes AddMoney deduct it in the card's shop
                        // currency.
                        ProfileHelper.AddMoney(-card.Params.PriceInShop, card.Params.CurrencyInShop, ProfileManager.Instance.Profile);
                        savedParts |= ProfileParts.Main;

                        // CollectCard receives savedParts by reference and may add the parts it
                        // changes; a null result leaves Return as the empty string.
                        Card collectCard = ProfileHelper.CollectCard(card, ProfileManager.Instance.Profile, ref savedParts);

                        if (collectCard != null)
                        {
                            returnActionResult.Return = collectCard.Id;
                        }
                        
                        // The profile is saved once, after every change, with all the flags
                        // gathered above.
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
                    returnActionResult.Error = new ServerError { Id = 401, Message = "Card not found" };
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
