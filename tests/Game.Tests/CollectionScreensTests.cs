using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;
using M = Game.Tests.MenuScreens2Tests;

namespace Game.Tests
{
	/// <summary>
	/// The collection (deck editing), leaderboard and achievements screens of the menu that the
	/// start built, reached by clicks.
	/// </summary>
	public class CollectionScreensTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		static string[] Ids(UIListHelper list)
		{
			return list.Items.Select(i => i.GetComponent<MediumCardController>().Card.Id).OrderBy(id => id).ToArray();
		}

		static GameObject Card(UIListHelper list, string id)
		{
			return list.Items.Single(i => i.GetComponent<MediumCardController>().Card.Id == id);
		}

		static string[] Ids(CardCategories category)
		{
			return Profile.CurrentCollection.Values.Where(c => c.Params.Category == category).Select(c => c.Id).OrderBy(id => id).ToArray();
		}

		[Fact]
		public void ACardChosenOrDraggedIntoAFilledDeckSlotSwapsInADraggedSlotCardMovesOutAndTheNextStartReadsTheDeck()
		{
			M.OpenOverMap("CollectionButton", "CollectionPanel");
			var collection = M.Find("CollectionPanel").GetComponent<PanelCollectionController>();
			UIPanelManager tabs = collection.tabControl.panelManager;
			M.Shown(tabs, "Tower");
			Assert.Equal(Ids(CardCategories.Tower), Ids(collection.listTower));
			ViewDeckItem first = M.Find("TowerDeck/Grid/DeckTower_0").GetComponent<ViewDeckItem>();
			Assert.Equal("c1", first.cardItem.Id);

			// The list's Frost_tower is picked, then the first slot clicked: the card goes in there,
			// and the slot's card takes the picked card's old slot.
			UICamera.Click(Card(collection.listTower, "c3"));
			M.Click("TowerDeck/Grid/DeckTower_0");
			Assert.Equal("c3", Profile.TowerDeck[0].CardId);
			Assert.Equal("c1", Profile.TowerDeck[2].CardId);
			Assert.Equal("c3", first.cardItem.Id);

			// The card dragged out of the first slot onto the second swaps with that slot's card.
			UICamera.Drag(first.gameObject, new Vector2(0f, -40f), M.Find("TowerDeck/Grid/DeckTower_1"));
			Assert.Equal("c2", Profile.TowerDeck[0].CardId);
			Assert.Equal("c3", Profile.TowerDeck[1].CardId);
			Assert.Equal("c2", first.cardItem.Id);

			// The list's Shoot_tower dragged down onto the first slot goes in, its old slot takes
			// that slot's card.
			UICamera.Drag(Card(collection.listTower, "c1"), new Vector2(0f, -40f), first.gameObject);
			Assert.Equal("c1", Profile.TowerDeck[0].CardId);
			Assert.Equal("c2", Profile.TowerDeck[2].CardId);

			// The strip's magic tab shows the profile's magic cards.
			M.Click("CollectionPanel/TabStrip/MagicTab");
			M.Shown(tabs, "Magic");
			Assert.Equal(Ids(CardCategories.Magic), Ids(collection.listMagic));
			M.Click("CollectionPanel/CloseButton");
			Assert.True(Engine.RunUntil(() => !M.SecondaryMenu.Changing && M.SecondaryMenu.CurrentPanel == null, 50));
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));

			Engine.Reset();
			StartTests.Boot();
			Assert.Equal("c1", Profile.TowerDeck[0].CardId);
			Assert.Equal("c3", Profile.TowerDeck[1].CardId);
			Assert.Equal("c2", Profile.TowerDeck[2].CardId);
		}

		[Fact]
		public void TheLeaderboardOpensWithThePlayersOwnRowInBothTabs()
		{
			M.Boot();
			M.Shown(M.MainMenu, "PlayMenuPanel");
			// Offline with no sync, the play menu's button opens the leaderboard all the same.
			Assert.True(TransactionManager.Instance.IsOffline && !SyncManager.Instance.CanSync);
			M.Click("PlayMenuPanel/ScoreButton");
			M.Shown(M.MainMenu, "ScorePanel");
			ScoreController score = M.Find("ScorePanel").GetComponent<ScoreController>();
			Engine.Frame();
			foreach (UIGrid grid in new[] { score.FriendsGridPanel, score.WorldGridPanel })
			{
				ScoreFriendsRowController mine = grid.GetComponentsInChildren<ScoreFriendsRowController>(true).Single();
				Assert.Equal(Profile.Score.ToString("#,##0"), mine.transform.FindChild("ScoreLabel").GetComponent<UILabel>().text);
				Assert.Equal("tFieldLight", mine.transform.FindChild("Bg1").GetComponent<UISlicedSprite>().spriteName);
			}
			Assert.EndsWith("1", score.WorldPlaceLabel.text);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		[Fact]
		public void TheAchievementsScreenListsEveryAchievementOfTheProfile()
		{
			M.Boot();
			M.Shown(M.MainMenu, "PlayMenuPanel");
			M.Click("PlayMenuPanel/AchievesButton");
			M.Shown(M.MainMenu, "AchievesPanel");
			// A frame on, as the player sees it (the empty cells' parts are gone).
			Engine.Frame();
			AchievesPanelController screen = M.Find("AchievesPanel/Achieves").GetComponent<AchievesPanelController>();
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
			int listed = screen.allGridPanel.GetComponentsInChildren<AchieveItemController>(true).Length
				+ screen.levelsGridPanel.GetComponentsInChildren<AchieveItemController>(true).Count(i => i.title != null);
			Assert.Equal(Profile.Achieves.Count, listed);
			string[] titles = screen.allGridPanel.GetComponentsInChildren<AchieveItemController>(true).Select(i => i.title.text).ToArray();
			Assert.Contains(Profile.Achieves.Values.First(a => string.IsNullOrEmpty(a.Params.LevelEqualsPrerequisite)).Params.Title, titles.Select(t => t.Split(" [")[0]));
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}
	}
}
