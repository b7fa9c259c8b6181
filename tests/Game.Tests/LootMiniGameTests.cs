using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.statistics;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class LootMiniGameTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		static UIPanelManager Panels { get { return GameObject.Find("HUD").GetComponent<UIPanelManager>(); } }

		static void Click(Component control)
		{
			control.gameObject.SendMessage("OnClick");
		}

		/// <summary>
		/// Boots, wins Level01 through the session's own action (which opens Boss01's three grinds), loads
		/// the easy grind from the profile as the level map's grind button does, starts it and wins
		/// it as the host types `winlevel`; the loot panel comes (Level01's won cards already taken). A
		/// loot of fewer than `cards` cards (the grind rolls one or two) gets Stone_tower cards
		/// added before the panel reads it.
		/// </summary>
		static LootMiniGameManager WinGrind(int cards = 1)
		{
			StartTests.Boot();
			LevelSessionTests.HintsSeen();
			LevelStatistic first = Profile.GetLevelStatistic("Level01", GameModes.Normal);
			SessionState session = new SessionState(first, first.LevelSL.gold, first.LevelSL.health,
				Profile.GetCardsInDeck(CardCategories.Tower), Profile.GetCardsInDeck(CardCategories.Magic));
			session.Over(GameStates.Win, 50, 10, 0);
			Assert.Null(ProfileManager.Instance.SessionOver(session.CreateSessionAction()).Error);
			Profile.BufferCollection.Clear(); // Level01's won cards, taken from its reward panel

			LevelStatistic grind = Profile.Grinds[GameModes.RandomEasy];
			Profile.SetLastLevel(grind);
			LevelManager.Instance.goToSession = true;
			LevelManager.Instance.LoadLevel(grind);
			Assert.True(Engine.RunUntil(() => GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Ready, 200), "the grind did not load");
			Assert.True(Engine.RunUntil(() => UILoadScreen.Instance.IsHiden, 200), "the load screen stayed");
			Assert.True(GameModesExpansions.IsRandom(LevelManager.Instance.CurrentMode));
			ConsoleManager console = HostConsole.Create();
			GameManager.Instance.SetState(GameStates.Start);
			Assert.True(Engine.RunUntil(() => !Panels.Changing, 60), "the in-play panel did not come");
			HostConsole.Type(console, "winlevel");
			Assert.Equal(GameStates.Win, GameManager.Instance.currentGameState);
			Assert.Equal(LootTypes.LootGame, Profile.Loot.Type);
			while (Profile.Loot.Cards.Count < cards)
			{
				Card card = ProfileHelper.CreateCard(Cards.Stone_tower);
				Profile.Loot.Cards.Add(card.Id, card);
			}
			Assert.True(Engine.RunUntil(() => !Panels.Changing && Panels.CurrentPanel != null && Panels.CurrentPanel.name == "PANEL_Loot", 60), "no loot panel");
			return Panels.CurrentPanel.GetComponent<LootMiniGameManager>();
		}

		static SecretCardPatchPrefabController[] Patches(LootMiniGameManager loot)
		{
			return loot.GetComponentsInChildren<SecretCardPatchPrefabController>();
		}

		/// <summary>
		/// Clicks the button to mix; the cards gather and spread, and the button reads Continue.
		/// </summary>
		static void Mix(LootMiniGameManager loot)
		{
			Assert.Equal(LootStates.BeforeMix, Profile.Loot.State);
			Assert.All(Patches(loot), p => Assert.False(p.Enabled));
			Click(loot._button);
			Assert.True(Engine.RunUntil(() => loot._button.Text == Localization.instance.Get("#BTN_CONTINUE"), 120), "the mix did not end");
			Assert.Equal(LootStates.AfterMix, Profile.Loot.State);
			Assert.All(Patches(loot), p => Assert.True(p.Enabled));
		}

		/// <summary>
		/// The free pick: the first patch's card goes to the buffer.
		/// </summary>
		static SecretCardPatchPrefabController FreePick(LootMiniGameManager loot)
		{
			SecretCardPatchPrefabController patch = Patches(loot)[0];
			Click(patch);
			Assert.Equal(LootStates.Bought1, Profile.Loot.State);
			return patch;
		}

		/// <summary>
		/// The one message box the HUD shows now.
		/// </summary>
		static MessageBoxController Box()
		{
			return MessageBoxManager.Instance.GetComponentsInChildren<MessageBoxController>().Single(b => b.gameObject.activeInHierarchy && !(b is TradeDialogController));
		}

		/// <summary>
		/// Clicks the box's button; the closed box goes at the frame's end.
		/// </summary>
		static void Answer(UIButtonController button)
		{
			Click(button);
			Engine.Frame();
		}

		void NoErrorsButMissingSounds()
		{
			Assert.Empty(Errors);
		}

		[Fact]
		public void AWonGrindOpensTheLootWhoseMixedPatchGivesItsCardAndContinueCompletesItIntoTheRewardPanelAndTheMenu()
		{
			LootMiniGameManager loot = WinGrind();
			Loot won = Profile.Loot;
			Mix(loot);

			SecretCardPatchPrefabController patch = Patches(loot)[0];
			int buffer = Profile.BufferCollection.Count, left = won.Cards.Count - 1;
			Click(patch);
			Assert.Equal(left, won.Cards.Count);
			Assert.Equal(buffer + 1, Profile.BufferCollection.Count);
			Card picked = loot.infoCardController.CurrentCard;
			Assert.Same(Profile.BufferCollection.Values.Last(), picked);
			Assert.Equal(LootStates.Bought1, won.State);
			Assert.True(loot._button.IsEnabled);

			Click(loot._button);
			Assert.Null(Profile.Loot);
			Assert.True(Engine.RunUntil(() => !Panels.Changing && Panels.CurrentPanel != null && Panels.CurrentPanel.name == "PANEL_Reward", 60), "no reward panel");
			InfoCardController info = Panels.CurrentPanel.GetComponent<SessionRewardPanelController>().infoCard;
			Assert.Same(picked, info.CurrentCard);
			Click(info.collectButton);
			Assert.Empty(Profile.BufferCollection);
			Assert.Contains(Profile.CurrentCollection.Values, c => c.Key == picked.Key);
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MenuScene", 200), "the menu did not load");
			NoErrorsButMissingSounds();
		}

		[Fact]
		public void AnExtraPickAfterTheFreeOneIsBoughtForSilverAndGivesASecondCardButWithTooLittleSilverItIsRefused()
		{
			LootMiniGameManager loot = WinGrind(3);
			Mix(loot);
			FreePick(loot);
			Engine.Frame(); // the picked card's slot goes at the frame's end
			SecretCardPatchPrefabController[] left = Patches(loot);
			Assert.Equal(2, left.Length);
			Assert.All(left, p => Assert.Equal("1", p.price.text));
			int buffer = Profile.BufferCollection.Count;

			Profile.Silver = 0;
			Click(left[0]);
			MessageBoxController refused = Box();
			Assert.Equal(Localization.instance.Get("#NOT_ENOUGHT_SILVER_CHANCE"), refused.messageLabel.text);
			Answer(refused.buttonCenter);
			Assert.Equal(0, Profile.Silver);
			Assert.Equal(buffer, Profile.BufferCollection.Count);
			Assert.Equal(2, Profile.Loot.Cards.Count);

			Profile.Silver = 10;
			Click(left[1]);
			MessageBoxController confirm = Box();
			Assert.Equal(string.Format(Localization.instance.Get("#CHANCE_CONFIRM"), 1), confirm.messageLabel.text);
			Answer(confirm.buttonRight);
			Assert.Equal(9, Profile.Silver);
			Assert.Equal(buffer + 1, Profile.BufferCollection.Count);
			Assert.Same(Profile.BufferCollection.Values.Last(), loot.infoCardController.CurrentCard);
			Assert.Equal(LootStates.Bought2, Profile.Loot.State);
			// The clicked patch was opened, the refused one stays closed with its card in the loot.
			Assert.False(left[1].Enabled);
			Assert.True(left[0].Enabled);
			Assert.Same(left[0].GetComponentInParent<MediumCardController>().Card, Profile.Loot.Cards.Values.Single());
			NoErrorsButMissingSounds();
		}

		[Fact]
		public void OnlyTheFirstPickIsFreeEachBoughtOneDoublesThePriceACancelTakesNothingAndAfterThreeBoughtPicksThePatchesClose()
		{
			LootMiniGameManager loot = WinGrind(5);
			Assert.All(Patches(loot), p => Assert.False(p.colliderBox.enabled));
			Mix(loot);
			Assert.All(Patches(loot), p => Assert.True(p.colliderBox.enabled));
			// Continue waits for the free pick.
			Assert.False(loot._button.IsEnabled);
			Profile.Silver = 100;

			SecretCardPatchPrefabController picked = FreePick(loot);
			Assert.Equal(100, Profile.Silver);
			Assert.Single(Profile.BufferCollection);
			// The picked patch takes no more clicks and goes with its card at the frame's end.
			Assert.False(picked.colliderBox.enabled);
			Engine.Frame();
			Assert.Equal(4, Patches(loot).Length);

			Click(Patches(loot)[0]);
			Answer(Box().buttonLeft);
			Assert.Equal(100, Profile.Silver);
			Assert.Single(Profile.BufferCollection);

			int silver = Profile.Silver;
			foreach (int price in new[] { 1, 2, 4 })
			{
				SecretCardPatchPrefabController patch = Patches(loot)[1];
				Assert.Equal(price.ToString(), patch.price.text);
				Click(patch);
				Answer(Box().buttonRight);
				silver -= price;
				Assert.Equal(silver, Profile.Silver);
				Assert.False(patch.Enabled);
			}
			Assert.Equal(LootStates.Remaining, Profile.Loot.State);
			Assert.Equal(4, Profile.BufferCollection.Count);

			// The last patch no longer answers: no box, no card, no silver.
			SecretCardPatchPrefabController last = Patches(loot).Single();
			Click(last);
			Assert.DoesNotContain(MessageBoxManager.Instance.GetComponentsInChildren<MessageBoxController>(), b => b.gameObject.activeInHierarchy);
			Assert.Equal(silver, Profile.Silver);
			Assert.Single(Profile.Loot.Cards);
			NoErrorsButMissingSounds();
		}

		[Fact]
		public void CollectingTheFreeCardOnItsInfoCardWithTwoCardsLeftCompletesTheLootAndWithNothingBufferedGoesBackToTheMenu()
		{
			LootMiniGameManager loot = WinGrind(3);
			Mix(loot);
			FreePick(loot);
			Card card = loot.infoCardController.CurrentCard;

			Click(loot.infoCardController.collectButton);
			Assert.True(Engine.RunUntil(() => Profile.Loot == null, 60), "the loot was not completed");
			Assert.Empty(Profile.BufferCollection);
			Assert.Contains(Profile.CurrentCollection.Values, c => c.Key == card.Key);
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MenuScene", 200), "the menu did not load");
			NoErrorsButMissingSounds();
		}
	}
}
