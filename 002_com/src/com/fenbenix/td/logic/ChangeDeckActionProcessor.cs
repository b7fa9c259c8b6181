/*
 * Saves the deck parts named by a deck action's categories and returns a ChangeDeck result; no
 * deck is changed in this method.
 */
using com.fenbenix.td.transaction;
using com.fenbenix.td.core;

namespace com.fenbenix.td.logic
{
    public class ChangeDeckActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            DeckAction deckAction = action as DeckAction;
            ReturnActionResult returnActionResult =
                new ReturnActionResult { Type = ServerActionTypes.ChangeDeck };
				

            if (deckAction != null)
            {
                // Tower and magic are checked separately, so an action that touches both saves
                // both parts in two calls. Other categories save nothing.
                if (deckAction.ContainsCategory(CardCategories.Tower))
                {
                    ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.TowerDeck);
                }

                if (deckAction.ContainsCategory(CardCategories.Magic))
                {
                    ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.MagicDeck);
                }

            }
            else
            {
                // Any action that is not a DeckAction saves nothing.
                returnActionResult.Error = new ServerError { Id = 101, Message = "Incorrect type of request" };
            }

            return returnActionResult;

        }
    }
}
