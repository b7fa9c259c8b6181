/*
 * Moves one card out of a loot set into the profile's buffer collection and returns the new card
 * id. The action type picks the loot set: daily, preorder, or the general loot for every other
 * type. The card is cloned under a fresh id, removed from the loot and added to the buffer, and
 * the profile is saved, all between a notification lock and unlock.
 */
using System;

using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using System.Collections.Generic;

namespace com.fenbenix.td.logic
{
	public class LootTakeCardActionProcessor : IActionProcessor
	{
		public LootTakeCardActionProcessor()
		{
		}

		#region IActionProcessor implementation

		public object Process(ServerAction action)
		{
			ParamAction typedActin = action as ParamAction;

			ReturnActionResult answer = new ReturnActionResult();

			answer.Type = action.Type;

			if (typedActin != null)
			{
				Loot loot;
				if (action.Type == ServerActionTypes.DailyOpenCard ||
				    action.Type == ServerActionTypes.DailyTakeCard)
				{
					loot = ProfileManager.Instance.Profile.Daily;
				}
				else if (action.Type == ServerActionTypes.PreorderOpenCard ||
				    action.Type == ServerActionTypes.PreorderTakeCard)
				{
					loot = ProfileManager.Instance.Profile.Preorder;
				}
				else
				{
					loot = ProfileManager.Instance.Profile.Loot;
				}

				if (loot != null)
				{
					// Param is used as the card's key in the loot's dictionary.
					Card card = loot.Cards[typedActin.Param];

					// The clone gets a new Guid id, so the buffer entry is keyed independently of
					// the loot entry it came from.
					Card cardNew = card.Clone() as Card;

					cardNew.Id = Guid.NewGuid().ToString();

					// Paired with UnlockNotification in the finally block, so the unlock runs even
					// when removing, adding or saving throws.
					ProfileManager.Instance.Profile.LockNotification();
					try
					{
						loot.Cards.Remove(typedActin.Param);
						ProfileManager.Instance.Profile.BufferCollection.Add(cardNew.Id, cardNew);
						ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main | ProfileParts.BufferCollection);

						answer.Return = cardNew.Id;
					}
					catch (Exception e)
					{
						// The exception is reported in the answer rather than rethrown. Steps that
						// finished before the failure are not undone here.
						answer.Error = new ServerError { Id = 666, Message = e.Message };
					}
					finally
					{
						ProfileManager.Instance.Profile.UnlockNotification(true);
					}
				}
				else
				{
					answer.Error = new ServerError { Id = 500, Message = "Loot not faound" };
				}
			}
			else
			{
				answer.Error = new ServerError { Id = 101, Message = "Incorrect type of request" };
			}
			
			return answer;
		}

		#endregion
	}
}
