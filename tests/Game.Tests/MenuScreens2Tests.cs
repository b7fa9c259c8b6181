using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The menu screens that change the profile through the ProfileManager: each built as its
	/// prefab would give it, reached by the click its code expects.
	/// </summary>
	public class MenuScreens2Tests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		internal static void Click(Component control)
		{
			control.gameObject.SendMessage("OnClick");
		}

		internal static void Boot()
		{
			StartTests.Boot();
			Assert.True(Engine.RunUntil(() => UILoadScreen.Instance.IsHiden, 200));
		}

		internal static UIPanelManager MainMenu { get { return GameObject.Find("01_MainMenu").GetComponent<UIPanelManager>(); } }

		internal static UIPanelManager SecondaryMenu { get { return GameObject.Find("SecondaryMenu").GetComponent<UIPanelManager>(); } }

		/// <summary>
		/// The first active object of the scene whose path ends with the given one
		/// ("PlayMenuPanel/PlayButton"), as the host's click finds it.
		/// </summary>
		internal static GameObject Find(string path)
		{
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
			{
				string full = t.name;
				for (Transform p = t.parent; p != null; p = p.parent) full = p.name + "/" + full;
				if (t.gameObject.activeInHierarchy && (full == path || full.EndsWith("/" + path))) return t.gameObject;
			}
			return null;
		}

		/// <summary>
		/// The mouse's click on the object at the path, as NGUI delivers it, a frame after the last
		/// one (the controls draw their flags' changes in their Update).
		/// </summary>
		internal static void Click(string path)
		{
			Engine.Frame();
			GameObject go = Find(path);
			Assert.True(go != null, "nothing to click at " + path);
			UICamera.Click(go);
		}

		/// <summary>
		/// Runs frames until the menu shows the named panel and has stopped changing.
		/// </summary>
		internal static void Shown(UIPanelManager menu, string panel)
		{
			Assert.True(Engine.RunUntil(() => !menu.Changing && menu.CurrentPanel != null && menu.CurrentPanel.name == panel, 200), panel + " was not shown");
		}

		/// <summary>
		/// Boots into the play menu, whose Play opens the map (the first play's comics seen before,
		/// the first start's daily bonus taken before), and waits until the map has settled with no
		/// panel over it.
		/// </summary>
		internal static void OpenMap()
		{
			Boot();
			LevelMapTests.Enter();
		}

		/// <summary>
		/// From the booted menu, the map's button opens its panel over the map.
		/// </summary>
		internal static void OpenOverMap(string button, string panel)
		{
			OpenMap();
			Click("LevelSelectPanel/Buttons/" + button);
			Shown(SecondaryMenu, panel);
		}

		internal static void Go(UIPanelManager manager, string panel)
		{
			manager.StartSetCurrentPanel(panel);
			Assert.True(Engine.RunUntil(() => !manager.Changing && manager.CurrentPanel.name == panel, 100));
		}

		internal static MessageBoxController OpenBox()
		{
			return MessageBoxManager.Instance.GetComponentsInChildren<MessageBoxController>().Single(b => b.gameObject.activeInHierarchy && !(b is TradeDialogController));
		}

		/// <summary>
		/// From the booted play menu (a first start: the default profile holds a daily bonus),
		/// Play opens the map, which opens the daily bonus over itself first.
		/// </summary>
		static DailyBonusManager OpenDailyBonus()
		{
			Shown(MainMenu, "PlayMenuPanel");
			Profile.Set("FirstPlay", false);
			Click("PlayMenuPanel/PlayButton");
			Shown(SecondaryMenu, "DailyBonusGame");
			return Find("SecondaryMenu/DailyBonusGame").GetComponent<DailyBonusManager>();
		}

		static InfoCardController CardPopup { get { return Find("GUICamera/InfoCardPrefab").GetComponent<InfoCardController>(); } }

		[Fact]
		public void TheDailyBonusShowsFiveDaysAndItsButtonTakesTodaysCardWhichTheNextStartReads()
		{
			Boot();
			string cardId = Profile.Daily.Cards.Values.First().Id;
			string[] buffer = Profile.BufferCollection.Keys.ToArray();
			Profile.DailyProgress = 2;

			DailyBonusManager daily = OpenDailyBonus();
			UIGrid grid = daily.GetComponentInChildren<UIGrid>();
			MediumCardController[] days = grid.GetComponentsInChildren<MediumCardController>();
			Assert.Equal(5, days.Length);
			Assert.Equal(cardId, days[2].Card.Id);
			Assert.False(days[2].lockSprite.enabled);
			Assert.True(days[3].lockSprite.enabled);

			Click("DailyBonusGame/_button");
			Engine.Frame();
			// The taken card is a copy with an id of its own, shown on the card popup.
			string taken = Profile.BufferCollection.Keys.Except(buffer).Single();
			Assert.Equal(taken, CardPopup.CurrentCard.Id);
			Assert.Null(Profile.Daily);
			Assert.Empty(Errors);

			Engine.Reset();
			StartTests.Boot();
			Assert.True(Profile.BufferCollection.ContainsKey(taken));
			Assert.Null(Profile.Daily);
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheTakenDailyCardIsCollectedOnThePopupAndContinueClosesTheDailyBonusOverTheMap()
		{
			Boot();
			int cards = Profile.CurrentCollection.Count;
			OpenDailyBonus();
			Click("DailyBonusGame/_button");
			Engine.Frame();

			Click("InfoCardPrefab/collectButton");
			Assert.True(Engine.RunUntil(() => Find("DailyBonusGame/_buttonLabel").GetComponent<UILabel>().text == Localization.instance.Get("#BTN_CONTINUE"), 100), "the collect did not end");
			Assert.Empty(Profile.BufferCollection);
			Assert.Equal(cards + 1, Profile.CurrentCollection.Count);
			Click("DailyBonusGame/_button");
			Assert.True(Engine.RunUntil(() => !SecondaryMenu.Changing && SecondaryMenu.CurrentPanel == null, 100), "the daily bonus did not close");
			// The map then shows its points, with nothing more over it.
			Engine.Frames(100);
			Assert.Null(SecondaryMenu.CurrentPanel);
			Assert.True(Find("Map/Level01/Level01").GetComponent<UIButtonController>().isVisible);
			Assert.Empty(Errors);
		}

		[Fact]
		public void ACardLeftInTheBufferComesBackOnTheRewardPanelOverTheMapWithTheForgottenLootMessage()
		{
			Boot();
			// A card won, not yet collected when the game was left.
			Card card = ProfileHelper.CreateCard(Cards.Stone_tower);
			Profile.BufferCollection.Add(card.Id, card);
			Profile.Daily = null;
			int stones = Profile.CurrentCollection.Values.Count(c => c.Key == Cards.Stone_tower);
			Shown(MainMenu, "PlayMenuPanel");
			Profile.Set("FirstPlay", false);

			Click("PlayMenuPanel/PlayButton");
			Shown(SecondaryMenu, "PANEL_Reward");
			MessageBoxController box = OpenBox();
			Assert.Equal(Localization.instance.Get("#LOOT_FOGOTTEN_MSG"), box.messageLabel.text);
			Click(box.buttonCenter);
			Assert.Equal(card.Id, Find("PANEL_Reward/InfoCard").GetComponent<InfoCardController>().CurrentCard.Id);
			Click("PANEL_Reward/InfoCard/collectButton");
			Assert.True(Engine.RunUntil(() => !SecondaryMenu.Changing && SecondaryMenu.CurrentPanel == null, 100), "the reward panel did not close");
			Assert.Empty(Profile.BufferCollection);
			Assert.Equal(stones + 1, Profile.CurrentCollection.Values.Count(c => c.Key == Cards.Stone_tower));
			Assert.Empty(Errors);
		}

		[Fact]
		public void AForgottenLootOpensOverTheMapAndItsPickedCardGoesThroughTheRewardPanelBackToTheMap()
		{
			Boot();
			// A won loot not yet played when the game was left.
			Profile.Loot = ProfileHelper.CreateLoot(1, LootTypes.LootGame);
			Profile.Daily = null;
			Shown(MainMenu, "PlayMenuPanel");
			Profile.Set("FirstPlay", false);

			Click("PlayMenuPanel/PlayButton");
			Shown(SecondaryMenu, "LootMiniGame");
			Assert.Equal(Localization.instance.Get("#LOOT_MINIGAME_FOGOTTEN_MSG"), OpenBox().messageLabel.text);
			Click(OpenBox().buttonCenter);
			LootMiniGameManager loot = Find("SecondaryMenu/LootMiniGame").GetComponent<LootMiniGameManager>();
			Click("LootMiniGame/Button");
			Assert.True(Engine.RunUntil(() => loot._button.Text == Localization.instance.Get("#BTN_CONTINUE"), 120), "the mix did not end");
			UICamera.Click(loot.GetComponentsInChildren<SecretCardPatchPrefabController>()[0].gameObject);
			Card picked = loot.infoCardController.CurrentCard;
			Click("LootMiniGame/Button");
			Assert.Null(Profile.Loot);
			Shown(SecondaryMenu, "PANEL_Reward");
			Assert.Same(picked, Find("PANEL_Reward/InfoCard").GetComponent<InfoCardController>().CurrentCard);
			Click("PANEL_Reward/InfoCard/collectButton");
			Assert.True(Engine.RunUntil(() => !SecondaryMenu.Changing && SecondaryMenu.CurrentPanel == null, 100), "the reward panel did not close");
			Assert.Empty(Profile.BufferCollection);
			Assert.Empty(Errors);
		}
	}
}
