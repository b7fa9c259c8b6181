/*
 * Sells one card from the current or buffer collection and credits the card's shop sell price. It
 * takes the card out of its deck and collection, and refills the deck slot with another card of
 * the same key when one exists. It then saves the profile parts it touched. Every failure is
 * reported as a ServerError in the returned result instead of being thrown.
 */
namespace com.fenbenix.td.logic
{
    using System;
    using System.Linq;
    using com.fenbenix.objectmodel;
    using com.fenbenix.td.core;
    using com.fenbenix.td.model;
    using com.fenbenix.td.transaction;
    using com.fenbenix.td.utils;

    public class SellCardActionProcessor : IActionProcessor
    {
        #region IActionProcessor Members

        public object Process( ServerAction action )
        {
            // Only a ParamAction carries the card id in Param; any other action type gets error
            // 101.
            var t = action as ParamAction;
            var result = new ReturnActionResult
                         {
                             Type = action.Type
                         };
            if ( t != null )
            {
                string id = t.Param;
                // SellBufferCard sells from the buffer collection; every other action type sells
                // from the current collection.
                UpdatableDictionary<string, Card> collection = action.Type == ServerActionTypes.SellBufferCard
                                                  ? ProfileManager.Instance.Profile.BufferCollection
                                                  : ProfileManager.Instance.Profile.CurrentCollection;
                Card card;
                if ( collection.TryGetValue( id, out card ) )
                {
                    if ( ProfileManager.Instance.Profile.CanSell( card ) )
                    {
                        // The notification lock covers the whole sale and is released in finally
                        // with UnlockNotification(true), so an exception cannot leave it locked.
                        ProfileManager.Instance.Profile.LockNotification();
                        try
                        {
                            ProfileHelper.AddMoney( card.Params.SellPriceInShop, card.Params.CurrencyInShop, ProfileManager.Instance.Profile );
                            // Parts start as the source collection plus Main. Selling a tower card
                            // that sits in a deck from the buffer, for example, gives
                            // BufferCollection | Main | TowerDeck.
                            var parts = ( action.Type == ServerActionTypes.SellBufferCard ? ProfileParts.BufferCollection : ProfileParts.CurrentCollection ) | ProfileParts.Main;
                            if ( ProfileHelper.TryRemoveCardFromDeck( card, ProfileManager.Instance.Profile ) )
                            {
                                parts |= ( card.Params.Category == CardCategories.Tower ) ? ProfileParts.TowerDeck : ProfileParts.MagicDeck;

                                // The replacement is searched for in CurrentCollection whatever
                                // the source collection was, with the sold card excluded by Id.
                                // TryAddToDeck then decides whether the replacement is placed.
                                var nextCard = ProfileManager.Instance.Profile.CurrentCollection.Values
                                                             .FirstOrDefault(c => c.Key == card.Key && c.Id != card.Id);
                                if (nextCard != null)
                                {
                                    ProfileHelper.TryAddToDeck(nextCard, ProfileManager.Instance.Profile);
                                }                                
                            }
                            //Удаляем карту из локальной коллекции
                            collection.Remove( id );

                            // Saved after the removal, so the written collection no longer holds
                            // the sold card.
                            ProfileStorage.Instance.SaveCurrentProfile(parts);
                        }
                        catch (Exception e)
                        {
                            // Any exception during the sale is returned as error 666 carrying the
                            // exception's message.
                            result.Error = new ServerError
                            {
                                Id = 666,
                                Message = e.Message
                            };
                        }
                        finally
                        {
                            ProfileManager.Instance.Profile.UnlockNotification( true );
                        }
                    }
                    else
                    {
                        // Error 202 means Profile.CanSell refused the card; error 201 below means
                        // the id was not found in the chosen collection.
                        result.Error = new ServerError
                                       {
                                           Id = 202,
                                           Message = "You can not sell this card"
                                       };
                    }
                }
                else
                {
                    result.Error = new ServerError
                                   {
                                       Id = 201,
                                       Message = "Card not found"
                                   };
                }
            }
            else
            {
                result.Error = new ServerError
                               {
                                   Id = 101,
                                   Message = "Incorrect type of request"
                               };
            }
            return result;
        }

        #endregion
    }
}
