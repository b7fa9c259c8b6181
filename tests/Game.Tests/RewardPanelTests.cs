/*
 * Drives Level01 to a win through the running scene objects and checks the victory and reward
 * panels that follow. WinL1 places three shoot towers, starts the level and waits for the victory
 * panel with a non-empty card buffer. ShowsRewardCards clicks a victory-panel button and waits for
 * the reward panel. TakeAll then consumes the buffer card by card through a callback that collects
 * or sells. Each test checks where the game goes afterwards: the menu, a restarted level, or, with
 * an empty buffer, a panel that closes at once.
 */
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RewardPanelTests : EngineFixture
	{
		/// <summary>
		/// Looked up on each use because scenes load and unload during a test.
		/// </summary>
		static UIPanelManager Panels { get { return GameObject.Find("HUD").GetComponent<UIPanelManager>(); } }

		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		static void Click(Component control)
		{
			// Calls OnClick on the control's components, as a click on it would.
			control.gameObject.SendMessage("OnClick");
		}

		/// <summary>
		/// Level01 won with three towers: the victory panel shows with the won cards in the buffer.
		/// </summary>
		static EndGamePanelController WinL1()
		{
			LevelSessionTests.LoadL1();
			// First throws if the deck holds no shoot tower, which fails the test.
			Card tower = Profile.GetCardsInDeck(CardCategories.Tower).First(c => c != null && c.Key == Cards.Shoot_tower);
			foreach (string tile in new[] { "t_1_0", "t_2_0", "t_3_0" })
			{
				Assert.NotNull(MapManager.Instance.PlaceTower(tower, GameObject.Find(tile).GetComponent<FieldTileEntity>()));
			}
			GameManager.Instance.SetState(GameStates.Start);
			Assert.True(Engine.RunUntil(() => GameManager.Instance.currentGameState == GameStates.Win, 3000), "the level was not won");
			// Changing is waited out so the panel is fully shown before its buttons are used.
			Assert.True(Engine.RunUntil(() => !Panels.Changing && Panels.CurrentPanel.name == "PANEL_Victory", 60), "no victory panel");
			Assert.NotEmpty(Profile.BufferCollection);
			return (EndGamePanelController)Panels.CurrentPanel;
		}

		/// <summary>
		/// Clicks the victory panel's button; the reward panel comes with the buffer's first card on its info card.
		/// </summary>
		static InfoCardController ShowsRewardCards(EndGamePanelController end, string button)
		{
			Click(end.transform.Find(button));
			Assert.True(Engine.RunUntil(() => !Panels.Changing && Panels.CurrentPanel.name == "PANEL_Reward", 60), "no reward panel");
			InfoCardController info = Panels.CurrentPanel.GetComponent<SessionRewardPanelController>().infoCard;
			Assert.True(info.gameObject.activeInHierarchy);
			// The info card starts at the buffer's first card; TakeAll reads CurrentCard from
			// there on.
			Assert.Same(Profile.BufferCollection.Values.First(), info.CurrentCard);
			return info;
		}

		/// <summary>
		/// Takes every shown card (collects or sells it), each after the one before has gone; the
		/// panel then leaves.
		/// </summary>
		static void TakeAll(InfoCardController info, System.Action<Card> take)
		{
			// left counts down from the buffer's starting size, so the loop runs once per card
			// even though take removes entries.
			for (int left = Profile.BufferCollection.Count; left > 0; left--)
			{
				Card card = info.CurrentCard;
				take(card);
				Assert.False(Profile.BufferCollection.ContainsKey(card.Id));
				// With 3 cards, the first two iterations wait for CurrentCard to change. The
				// third, where left is 1, waits instead for the reward panel to close or be
				// replaced.
				Assert.True(Engine.RunUntil(() => left == 1 ? Panels.CurrentPanel == null || Panels.CurrentPanel.name != "PANEL_Reward" : info.CurrentCard != card, 60), "the next card was not shown");
			}
		}

		void NoErrorsButMissingSounds()
		{
			// The errors the fixture collected during the test must be empty.
			Assert.Empty(Errors);
		}

		[Fact]
		public void NextShowsTheWonCardsOneAtATimeEachCollectTakesItAndThenTheGameGoesBackToTheMenu()
		{
			EndGamePanelController end = WinL1();
			InfoCardController info = ShowsRewardCards(end, "NextButton");
			TakeAll(info, card =>
			{
				Click(info.collectButton);
				// A card with the same Key must now be in the current collection.
				Assert.Contains(Profile.CurrentCollection.Values, c => c.Key == card.Key);
			});
			Assert.Empty(Profile.BufferCollection);
			// After the last card the menu scene loads.
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MenuScene", 200), "the menu did not load");
			// Left after its win, the session keeps that result for the map (no forge help).
			Assert.Equal(GameStates.Win, LevelManager.Instance.LastSessionResult);
			NoErrorsButMissingSounds();
		}

		[Fact]
		public void ReplayShowsTheWonCardsFirstAndThenRestartsTheLevel()
		{
			EndGamePanelController end = WinL1();
			InfoCardController info = ShowsRewardCards(end, "ReplayButton");
			// Replay still shows the reward cards first, and the game state stays Win while they
			// are shown.
			Assert.Equal(GameStates.Win, GameManager.Instance.currentGameState);
			TakeAll(info, card => Click(info.collectButton));
			Assert.True(Engine.RunUntil(() => GameManager.Instance.currentGameState == GameStates.Ready, 200), "the level did not restart");
			Assert.Equal("Level_01", Application.loadedLevelName);
			// The restarted level has none of the towers WinL1 placed.
			Assert.Empty(MapManager.Instance.placedTowers);
			Assert.True(Engine.RunUntil(() => !Panels.Changing && Panels.CurrentPanel.name == "PANEL_Start", 60), "no start panel");
			Engine.Frames(40); // the won session's last cutscene ends meanwhile
			Assert.Equal("PANEL_Start", Panels.CurrentPanel.name);
			NoErrorsButMissingSounds();
		}

		[Fact]
		public void WonCardsSoldFromThePanelLeaveTheBufferForSilverAndThenTheGameGoesOn()
		{
			EndGamePanelController end = WinL1();
			// Set before the reward panel opens; each card's shop button is then asserted visible.
			Profile.openAllPanels = true;
			InfoCardController info = ShowsRewardCards(end, "NextButton");
			// The expected silver is computed before any sale as the current silver plus every
			// buffered card's sell price. For example, 100 silver and two cards selling for 10 and
			// 15 give 125. owned must not change, since sold cards do not enter the collection.
			int silver = Profile.Silver + Profile.BufferCollection.Values.Sum(c => c.Params.SellPriceInShop), owned = Profile.CurrentCollection.Count;
			TakeAll(info, card =>
			{
				Assert.True(info.shopButton.IsVisible);
				Click(info.shopButton);
				// Single requires exactly one active trade dialog; clicking its right button
				// completes the sale.
				Click(MessageBoxManager.Instance.GetComponentsInChildren<TradeDialogController>().Single(b => b.gameObject.activeInHierarchy).buttonRight);
				Engine.Frame(); // the closed dialog goes at the frame's end
			});
			Assert.Equal(silver, Profile.Silver);
			Assert.Equal(owned, Profile.CurrentCollection.Count);
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MenuScene", 200), "the menu did not load");
			NoErrorsButMissingSounds();
		}

		[Fact]
		public void AnEmptyBufferClosesThePanelAtOnceAndItsContinueActionRunsOnce()
		{
			EndGamePanelController end = WinL1();
			// Emptied after the win so the reward panel opens with nothing to show.
			Profile.BufferCollection.Clear();
			int runs = 0;
			// Counts the runs of the continue action.
			end.rewardPanel.SetContinueAction(() => runs++);
			Panels.StartSetCurrentPanel("PANEL_Reward");
			Assert.True(Engine.RunUntil(() => !Panels.Changing && Panels.CurrentPanel == null, 60), "the panel stayed");
			Assert.Equal(1, runs);
			Assert.False(end.rewardPanel.infoCard.gameObject.activeSelf);

			// Opening the panel again must not run the action a second time, and the level stays
			// loaded.
			Panels.StartSetCurrentPanel("PANEL_Reward");
			Assert.True(Engine.RunUntil(() => !Panels.Changing && Panels.CurrentPanel == null, 60), "the panel stayed");
			Assert.Equal(1, runs);
			Assert.Equal("Level_01", Application.loadedLevelName);
			NoErrorsButMissingSounds();
		}
	}
}
