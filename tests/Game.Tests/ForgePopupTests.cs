using System;
using System.Linq;
using com.fenbenix.td.achieve;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScreens2Tests;
using static Game.Tests.ForgeScreenTests;

namespace Game.Tests
{
	/// <summary>
	/// The card popup's forge buttons, to the fuse and evolution sub-panels of the forge, and the
	/// achievements screen's paging arrows, on the menu that the start built.
	/// </summary>
	public class ForgePopupTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		/// <summary>
		/// The card popup of the menu that the start built, shown by a click on the collection's
		/// deck slot that holds the profile's card.
		/// </summary>
		static InfoCardController ShowInPopup(string cardId)
		{
			ViewDeckItem slot = Find("CollectionPanel/Deck").GetComponentsInChildren<ViewDeckItem>().First(v => v.cardItem != null && v.cardItem.Id == cardId);
			UICamera.Click(slot.gameObject);
			return Popup;
		}

		/// <summary>
		/// The forge's sub-panel that is shown once the menu and the forge's tabs stop changing.
		/// </summary>
		static UIPanelController ShownTab(ForgePanelController forge)
		{
			UIPanelManager menu = forge.GetComponent<UIPanelController>().Manager;
			UIPanelManager tabs = forge.GetComponentInChildren<UIPanelManager>();
			Assert.True(Engine.RunUntil(() => !menu.Changing && !tabs.Changing && menu.CurrentPanel == forge.GetComponent<UIPanelController>(), 200));
			return tabs.CurrentPanel;
		}

		[Fact]
		public void ThePopupsFuseButtonOpensTheForgesFuseWithTheCardAsItsTarget()
		{
			OpenOverMap("CollectionButton", "CollectionPanel");
			// The forge opens at the fourth level (the data has two): the console's open-all switch.
			Profile.openAllPanels = true;
			// Frost_tower: a rare tower, with other towers to fuse into it.
			Card card = Profile.CurrentCollection["c3"];

			InfoCardController popup = ShowInPopup("c3");
			Assert.Same(card, popup.CurrentCard);
			Assert.True(popup.fuseButton.IsVisible);
			Click(popup.fuseButton);

			Assert.False(popup.gameObject.activeSelf);
			Assert.Equal("FusePanel", ShownTab(popup.forge).name);
			// A frame on, as the player sees it.
			Engine.Frame();
			InfoCardController target = popup.forge.fuseController.infoCardPos.GetComponentsInChildren<InfoCardController>(true).Single();
			Assert.True(target.gameObject.activeSelf);
			Assert.Same(card, target.CurrentCard);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		[Fact]
		public void ThePopupsEvolButtonOpensTheForgesEvolutionWithTheCardInSlotOne()
		{
			OpenOverMap("CollectionButton", "CollectionPanel");
			Profile.openAllPanels = true;
			// A second Stone_tower from the shop, so the profile's Stone_tower can evolve.
			ITransaction bought = ProfileManager.Instance.BuyCard(Profile.GeneralShop["Stone_tower"]);
			Assert.True(bought.IsDone && bought.Error == null);
			Card card = Profile.CurrentCollection["c2"];

			InfoCardController popup = ShowInPopup("c2");
			Assert.True(popup.evolButton.IsVisible);
			Click(popup.evolButton);
			Assert.False(popup.gameObject.activeSelf);
			Assert.Equal("EvolutionPanel", ShownTab(popup.forge).name);
			// A frame on, as the player sees it.
			Engine.Frame();
			InfoCardController slot1 = popup.forge.evolController.infoCard1Pos.GetComponentsInChildren<InfoCardController>(true).Single();
			Assert.True(slot1.gameObject.activeSelf);
			Assert.Same(card, slot1.CurrentCard);
			Assert.False(popup.forge.evolController.evolChangeButton1Big.enabled);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		[Fact]
		public void TheForgeButtonsShowOnlyForACardThatAllowsTheActionWithTheForgeOpenAndEvolvingALoneCopyOnlySaysSo()
		{
			OpenOverMap("CollectionButton", "CollectionPanel");
			Func<string, bool[]> shown = id =>
			{
				InfoCardController p = ShowInPopup(id);
				return new[] { p.fuseButton.IsVisible, p.evolButton.IsVisible };
			};

			// The forge is shut at the start: no forge button even for a card that allows both.
			Assert.False(Profile.ForgeOpened());
			Assert.Equal(new[] { false, false }, shown("c3"));
			Profile.openAllPanels = true;
			Assert.Equal(new[] { true, true }, shown("c3"));
			// A Normal tower cannot be fused, but evolves; a level-0 magic card does neither.
			Assert.Equal(new[] { false, true }, shown("c1"));
			Assert.Equal(new[] { false, false }, shown("c4"));

			// The only Shoot_tower has no copy to evolve with: a message, and the popup stays.
			InfoCardController popup = ShowInPopup("c1");
			Click(popup.evolButton);
			Assert.Equal(Localization.instance.Get("#FORGE_ERROR"), OpenBox().messageLabel.text);
			Assert.True(popup.gameObject.activeSelf);
			Engine.Frames(30);
			Assert.False(popup.forge.GetComponent<UIPanelController>().IsCurrent);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		/// <summary>
		/// More achievements not tied to a level, as the static data could hold (the data has two),
		/// added before the screen first wakes:
		/// copies of the first with keys and sort indexes of their own.
		/// </summary>
		static void AddAchieves(int count)
		{
			AchievesSL data = ResourceManager.Instance.Achieves;
			AchieveSL first = data.achieves.First(a => a.key == "first_win");
			AchieveSL[] extra = Enumerable.Range(0, count).Select(i => new AchieveSL
			{
				key = "extra" + i, locId = (100 + i).ToString(), category = first.category, targetCount = 1,
				icon = first.icon, weight = first.weight, prereqs = first.prereqs,
			}).ToArray();
			data.achieves = data.achieves.Concat(extra).ToArray();
			data._achieveDict = null;
			foreach (AchieveSL sl in extra)
			{
				Profile.Achieves.Add(sl.key, new Achieve { Key = sl.key });
			}
		}

		/// <summary>
		/// The achievements screen that the start builds, opened by the play menu's button: two
		/// columns of five (all) or four (levels) items make its ten and eight items a page.
		/// </summary>
		static AchievesPanelController OpenAchieves()
		{
			Shown(MainMenu, "PlayMenuPanel");
			Click("PlayMenuPanel/AchievesButton");
			Shown(MainMenu, "AchievesPanel");
			// A frame on, as the player sees it (the dots the screen replaced as it showed are gone).
			Engine.Frame();
			return Find("AchievesPanel/Achieves").GetComponent<AchievesPanelController>();
		}

		/// <summary>
		/// The page the dots mark (the dots run left to right), and the grid's page after its move.
		/// </summary>
		static int[] Page(AchievesPanelController screen)
		{
			Engine.RunUntil(() => iTween.Count(screen.allGridPanel.gameObject) == 0, 50);
			AchieveCirclePageController[] dots = screen.GetComponentsInChildren<AchieveCirclePageController>().OrderBy(d => d.transform.localPosition.x).ToArray();
			return new[] { Array.FindIndex(dots, d => d.actived.enabled), Mathf.RoundToInt(-screen.allGridPanel.transform.localPosition.x / 896) };
		}

		[Fact]
		public void TheAchievementsArrowsPageThroughTheListAndStopAtItsEnds()
		{
			Boot();
			// 25 achievements not tied to a level: three pages of ten.
			AddAchieves(23);
			AchievesPanelController screen = OpenAchieves();
			Assert.True(screen.switchAll.isChecked);
			Assert.Equal(3, screen.GetComponentsInChildren<AchieveCirclePageController>().Length);
			Assert.Equal(new[] { 0, 0 }, Page(screen));
			Assert.False(screen.leftBtn.IsEnabled);

			Click("AchievesPanel/RightButton");
			Assert.Equal(new[] { 1, 1 }, Page(screen));
			Assert.True(screen.leftBtn.IsEnabled && screen.rightBtn.IsEnabled);
			Click("AchievesPanel/RightButton");
			Assert.Equal(new[] { 2, 2 }, Page(screen));
			Assert.False(screen.rightBtn.IsEnabled);
			// The last page: the right arrow does nothing.
			Click("AchievesPanel/RightButton");
			Assert.Equal(new[] { 2, 2 }, Page(screen));

			Click("AchievesPanel/LeftButton");
			Assert.Equal(new[] { 1, 1 }, Page(screen));
			Click("AchievesPanel/LeftButton");
			Assert.Equal(new[] { 0, 0 }, Page(screen));
			Assert.False(screen.leftBtn.IsEnabled);
			Assert.True(screen.rightBtn.IsEnabled);
			Click("AchievesPanel/LeftButton");
			Assert.Equal(new[] { 0, 0 }, Page(screen));
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		[Fact]
		public void AnArrowClickedWhileThePageStillMovesIsIgnoredSoTheDotsKeepToTheShownPage()
		{
			Boot();
			AddAchieves(23);
			AchievesPanelController screen = OpenAchieves();

			Click("AchievesPanel/RightButton");
			Click("AchievesPanel/RightButton");
			Assert.Equal(new[] { 1, 1 }, Page(screen));
			// The last page can still be reached.
			Click("AchievesPanel/RightButton");
			Assert.Equal(new[] { 2, 2 }, Page(screen));
			Click("AchievesPanel/LeftButton");
			Click("AchievesPanel/LeftButton");
			Assert.Equal(new[] { 1, 1 }, Page(screen));
			Assert.True(screen.leftBtn.IsEnabled && screen.rightBtn.IsEnabled);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}
	}
}
