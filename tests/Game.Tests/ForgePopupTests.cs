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
	/// The card popup's forge buttons, to the fuse and evolution sub-panels of the forge that the
	/// start built, and the achievements screen's paging arrows, built as their prefabs give them.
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
		/// More achievements not tied to a level, as the static data could hold (the data has two):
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
		/// The menu with the achievements screen, built as CollectionScreensTests builds it, with
		/// the two lists' slides: each on its grid, under the clip panel one page (896) wide; two
		/// columns (the item's background 396 wide plus 52) of five (all) or four (levels) items make
		/// the screen's ten and eight items a page. The screen is shown.
		/// </summary>
		static AchievesPanelController OpenAchieves()
		{
			GameObject achieve = Template("Achieve");
			var achieveItem = achieve.AddComponent<AchieveItemController>();
			achieveItem.shareSocialButtonController = Build<ShareSocialController>("Share", achieve.transform, null);
			Fill(achieveItem);
			achieveItem.bg_inactive.transform.localScale = new Vector3(396, 100, 1);
			GameObject dot = Template("Dot");
			Fill(dot.AddComponent<AchieveCirclePageController>());
			AchievesPanelController screen = null;
			UIPanelManager menu = Menu(Panel("PlayMenuPanel"), Panel("AchievesPanel", go =>
			{
				Func<string, UIButtonController> arrow = name => Build<UIButtonController>(name, go.transform, b => b.gameObject.AddComponent<UITweenContainer>());
				UIButtonController left = arrow("LeftButton"), right = arrow("RightButton");
				screen = Build<AchievesPanelController>("Achieves", go.transform, a =>
				{
					Build<SliderPercentageController>("Slider", a.transform, null);
					var lists = new GameObject("Lists");
					lists.transform.parent = a.transform;
					lists.AddComponent<UIPanel>().clipRange = new Vector4(0, 0, 896, 600);
					Func<UIGrid, int, ListSlide2> slide = (grid, rows) =>
					{
						grid.arrangement = UIGrid.Arrangement.Vertical;
						grid.maxPerLine = rows;
						// The slide wakes with its grid, after the screen has filled it.
						ListSlide2 s2 = grid.gameObject.AddComponent<ListSlide2>();
						s2.target = grid.transform;
						s2._panel = go.GetComponent<UIPanelController>();
						return s2;
					};
					a.allGridPanel = Build<UIGrid>("All", lists.transform, g => g.gameObject.AddComponent<TweenPosition>());
					a.levelsGridPanel = Build<UIGrid>("Levels", lists.transform, g =>
					{
						g.gameObject.AddComponent<TweenPosition>();
						g.gameObject.AddComponent<UITweenContainer>().vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3 { target = g.gameObject } };
					});
					a.listSlideAll = slide(a.allGridPanel, 5);
					a.listSlideLevels = slide(a.levelsGridPanel, 4);
					a.uiPanelController = go.GetComponent<UIPanelController>();
					a.AchieveItemPrefab = achieve;
					a.AchieveCirclePagePrefab = dot;
					a.leftBtn = left;
					a.rightBtn = right;
					Fill(a);
					foreach (UIImageCheckbox box in new[] { a.switchAll, a.switchLevels })
					{
						box.gameObject.AddComponent<UIImageCheckboxSettings>().target = Build<UISprite>("Icon", box.transform, null);
					}
				});
			}));
			Go(menu, "AchievesPanel");
			return screen;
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

			Click(screen.rightBtn);
			Assert.Equal(new[] { 1, 1 }, Page(screen));
			Assert.True(screen.leftBtn.IsEnabled && screen.rightBtn.IsEnabled);
			Click(screen.rightBtn);
			Assert.Equal(new[] { 2, 2 }, Page(screen));
			Assert.False(screen.rightBtn.IsEnabled);
			// The last page: the right arrow does nothing.
			Click(screen.rightBtn);
			Assert.Equal(new[] { 2, 2 }, Page(screen));

			Click(screen.leftBtn);
			Assert.Equal(new[] { 1, 1 }, Page(screen));
			Click(screen.leftBtn);
			Assert.Equal(new[] { 0, 0 }, Page(screen));
			Assert.False(screen.leftBtn.IsEnabled);
			Assert.True(screen.rightBtn.IsEnabled);
			Click(screen.leftBtn);
			Assert.Equal(new[] { 0, 0 }, Page(screen));
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		[Fact]
		public void AnArrowClickedWhileThePageStillMovesIsIgnoredSoTheDotsKeepToTheShownPage()
		{
			Boot();
			AddAchieves(23);
			AchievesPanelController screen = OpenAchieves();

			Click(screen.rightBtn);
			Click(screen.rightBtn);
			Assert.Equal(new[] { 1, 1 }, Page(screen));
			// The last page can still be reached.
			Click(screen.rightBtn);
			Assert.Equal(new[] { 2, 2 }, Page(screen));
			Click(screen.leftBtn);
			Click(screen.leftBtn);
			Assert.Equal(new[] { 1, 1 }, Page(screen));
			Assert.True(screen.leftBtn.IsEnabled && screen.rightBtn.IsEnabled);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}
	}
}
