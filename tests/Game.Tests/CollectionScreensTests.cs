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
	/// The collection (deck editing), leaderboard and achievements screens, each built as its
	/// prefab would give it, after the real start.
	/// </summary>
	public class CollectionScreensTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		[Fact]
		public void ChoosingACardForAFilledDeckSlotSwapsTheSlotsAndTheNextStartReadsTheDeck()
		{
			M.Boot();
			// A deck slot: its art and price field under the root.
			GameObject slot = M.Template("ViewDeckItem");
			var item = slot.AddComponent<ViewDeckItem>();
			item.mainSprite = M.Sprite("Main", slot.transform);
			item.price = M.Build<IconTextFieldController>("Price", slot.transform, null);
			M.Fill(item);
			var deck = M.Build<DeckPanelViewController>("Deck", null, d =>
			{
				d.ViewCardItemPref = slot;
				d.gameObject.AddComponent<EqualizationStruct>();
			});
			var collection = M.Build<PanelCollectionController>("CollectionPanel", null, c =>
			{
				c.deckView = deck;
				c.dragCard = M.Build<DragCardController>("DragCard", c.transform, d => d.viewDeckItemPrefab = slot);
				c.listTower = M.Build<UIListHelper>("Towers", c.transform, null);
				c.listMagic = M.Build<UIListHelper>("Magic", c.transform, null);
			});
			Engine.Frame();
			ViewDeckItem first = deck.GetViewDeckByIndex(0);
			Assert.Equal("c1", first.cardItem.Id);

			var selected = new GameObject("Selected");
			selected.SetActive(false);
			collection.selectedCard = M.Card(selected);
			selected.SetActive(true);
			collection.selectedCard.Card = Profile.CurrentCollection["c3"];
			collection.CardDeckInfoCall(first);

			Assert.Equal("c3", Profile.TowerDeck[0].CardId);
			Assert.Equal("c1", Profile.TowerDeck[2].CardId);
			Assert.Equal("c3", first.cardItem.Id);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));

			Engine.Reset();
			StartTests.Boot();
			Assert.Equal("c3", Profile.TowerDeck[0].CardId);
			Assert.Equal("c1", Profile.TowerDeck[2].CardId);
			Assert.Equal("c2", Profile.TowerDeck[1].CardId);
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
