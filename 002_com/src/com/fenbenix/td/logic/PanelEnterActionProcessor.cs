/*
 * Clears "new content" flags in the profile when the client reports that a UI panel was opened,
 * then saves the affected profile parts. Process dispatches on the action's string parameter to
 * one handler per panel. An unrecognised panel name matches no case and still returns an answer
 * with no error. Most handlers reset one profile flag and save Main, while the talents and
 * level-select handlers also move item statuses forward.
 */
using com.fenbenix.objectmodel;
using com.fenbenix.td.achieve;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using System;

namespace com.fenbenix.td.logic
{
	public class PanelEnterActionProcessor : IActionProcessor
	{
		public PanelEnterActionProcessor()
		{
		}

		#region IActionProcessor implementation

		public object Process(ServerAction action)
		{
			ParamAction typedActin = action as ParamAction;

			ReturnActionResult answer = new ReturnActionResult { Type = ServerActionTypes.PanelEnter };

			if (typedActin != null)
			{
				// Panel names are matched exactly, including case.
				switch (typedActin.Param)
				{
				case "CollectionPanel":
					CollectionPanelEnter();
					break;
				case "LevelUpPanel":
					LevelUpPanelPanelEnter();
					break;
				case "ShopPanel":
					ShopPanelEnter();
					break;
				case "TalentsPanel":
					TalentsPanelEnter();
					break;
				case "LevelSelectPanel":
					// This is the only handler given the answer, so it is the only one that can
					// report an error.
					LevelSelectPanelEnter(answer);
					break;
				}
			}
			else
			{
				answer.Error = new ServerError { Id = 101, Message = "Incorrect type of request" };
			}
			
			return answer;
		}

		private void CollectionPanelEnter()
		{
			ProfileManager.Instance.Profile.Set("NewCollection", false);
			ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
		}
		
		private void LevelUpPanelPanelEnter()
		{
			ProfileManager.Instance.Profile.Set("LevelUp", false);
			ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
		}
		
		private void ShopPanelEnter()
		{
			ProfileManager.Instance.Profile.Set("NewShop", false);
			ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
		}

		private void TalentsPanelEnter()
		{
			ProfileManager.Instance.Profile.Set("NewTalents", false);
			UpdatableDictionary<string, Talent> talents = ProfileManager.Instance.Profile.Talents;

			// Only New talents become Seen. Every other status is left unchanged.
			foreach (Talent item in talents.Values)
			{
				if (item.Status == Talent.States.New)
				{
					item.Status = Talent.States.Seen;
				}
			}
			ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main | ProfileParts.Talents);
		}
		
		private void LevelSelectPanelEnter(ReturnActionResult result)
		{
			// All status changes run under the notification lock, and the finally block always
			// releases it.
			ProfileManager.Instance.Profile.LockNotification();
			try
			{
				ProfileManager.Instance.Profile.Set("FirstPlay", false);

				var levels = ProfileManager.Instance.Profile.StoryLevels;

				// Each panel entry advances a level by at most one step: New becomes Seen, and
				// Seen becomes Cleared once Wins is above zero. A New level that already has wins
				// therefore needs two entries to reach Cleared.
				foreach (LevelStatistic level in levels.Values)
				{
					if (level.Status == LevelStatistic.Statuses.New)
					{
						level.Status = LevelStatistic.Statuses.Seen;
					}
					else if (level.Status == LevelStatistic.Statuses.Seen)
					{
						if (level.Wins > 0)
						{
							level.Status = LevelStatistic.Statuses.Cleared;
						}
					}
				}
				// Story levels are saved before grinds are processed, so if the grind step throws,
				// the story-level changes are already saved.
				ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main | ProfileParts.StoryLevels);

				//проставим статусы для гринд-уровней
				if (ProfileManager.Instance.Profile.Grinds.Count > 0)
				{
					// Grind levels follow the same status rule and are saved separately under
					// GrindStatistics.
					var grinds = ProfileManager.Instance.Profile.Grinds;

					foreach (LevelStatistic grind in grinds.Values)
					{
						if (grind.Status == LevelStatistic.Statuses.New)
						{
							grind.Status = LevelStatistic.Statuses.Seen;
						}
						else if (grind.Status == LevelStatistic.Statuses.Seen)
						{
							if (grind.Wins > 0)
							{
								grind.Status = LevelStatistic.Statuses.Cleared;
							}
						}
					}
					ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.GrindStatistics);
				}
			}
			catch (Exception e)
			{
				// The error goes into the shared answer, and Process returns it to the caller.
				result.Error = new ServerError { Id = 666, Message = e.Message };
			}
			finally
			{
				ProfileManager.Instance.Profile.UnlockNotification(true);
			}
		}

		#endregion
	}
}
