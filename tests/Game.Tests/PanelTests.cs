using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScreens2Tests;

namespace Game.Tests
{
	/// <summary>
	/// The secondary menu that the start built, whose panels over the map slide in and out by
	/// their tween containers.
	/// </summary>
	public class PanelTests : EngineFixture
	{
		readonly List<string> events = new List<string>();

		void Hear(UIPanelController panel)
		{
			string name = panel.name;
			panel.EventStartActivating += (s, e) => events.Add(name + " activating");
			panel.EventActivated += (s, e) => events.Add(name + " activated");
			panel.EventStartDeactivating += (s, e) => events.Add(name + " deactivating");
			panel.EventDeactivated += (s, e) => events.Add(name + " deactivated");
		}

		/// <summary>The alpha the panel's slide tween left it at.</summary>
		static float Alpha(UIPanelController panel)
		{
			return panel.GetComponent<TweenColorAlfa>().alfa;
		}

		/// <summary>
		/// A loot left unplayed opens the loot mini-game over the map; its picked card switches it to
		/// the reward panel, whose collect goes back.
		/// </summary>
		[Fact]
		public void SwitchingPlaysThePanelsTweensAndRaisesTheirEventsInOrder()
		{
			Boot();
			Profile profile = ProfileManager.Instance.Profile;
			profile.Loot = ProfileHelper.CreateLoot(1, LootTypes.LootGame);
			profile.Daily = null;
			Shown(MainMenu, "PlayMenuPanel");
			profile.Set("FirstPlay", false);
			UIPanelManager manager = SecondaryMenu;
			UIPanelController loot = manager.panels.Single(p => p.name == "LootMiniGame"), reward = manager.panels.Single(p => p.name == "PANEL_Reward");

			Click("PlayMenuPanel/PlayButton");
			Shown(manager, "LootMiniGame");
			// Shown, its tween played forward to its end.
			Assert.Equal(0f, Alpha(loot));
			Click(OpenBox().buttonCenter);
			LootMiniGameManager game = loot.GetComponent<LootMiniGameManager>();
			Click("LootMiniGame/Button");
			Assert.True(Engine.RunUntil(() => game._button.Text == Localization.instance.Get("#BTN_CONTINUE"), 120), "the mix did not end");
			UICamera.Click(game.GetComponentsInChildren<SecretCardPatchPrefabController>()[0].gameObject);
			Hear(loot);
			Hear(reward);
			manager.StartChanging += (s, e) => events.Add("start changing");
			manager.CurrentPanelChanged += (s, e) => events.Add("changed");
			manager.StopChanging += (s, e) => events.Add("stop changing");

			Click("LootMiniGame/Button");
			Assert.True(manager.Changing);
			// A panel asked for while the switch runs (the map's collection button) is dropped.
			Click("LevelSelectPanel/Buttons/CollectionButton");
			Assert.True(Engine.RunUntil(() => !manager.Changing, 50));
			Assert.Same(reward, manager.CurrentPanel);
			Assert.Same(loot, manager.PrevPanel);
			// The manager hears a panel's tweens finish before the panel itself does.
			Assert.Equal(new[] { "start changing", "LootMiniGame deactivating", "changed", "PANEL_Reward activating", "LootMiniGame deactivated", "stop changing", "PANEL_Reward activated" }, events);
			// The left panel's tween played back to its start, the shown one's forward to its end.
			Assert.Equal(100f, Alpha(loot));
			Assert.Equal(0f, Alpha(reward));

			// The reward's collect goes back: the reward panel has no back panel, so to none; then
			// its deactivation runs the loot's continue, itself a Back (from none to none).
			events.Clear();
			Click("PANEL_Reward/InfoCard/collectButton");
			Assert.True(Engine.RunUntil(() => !manager.Changing && manager.CurrentPanel == null, 100), "the reward panel did not close");
			Assert.Equal(new[] { "start changing", "PANEL_Reward deactivating", "changed", "stop changing", "PANEL_Reward deactivated", "start changing", "stop changing" }, events);
			Assert.Equal(100f, Alpha(reward));
			Assert.Empty(Errors);
		}
	}
}
