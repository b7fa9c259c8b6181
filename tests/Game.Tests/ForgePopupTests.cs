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
	/// The card popup's forge buttons, from the collection screen to the forge's fuse and evolution
	/// sub-panels, and the achievements screen's paging arrows; built as their prefabs give them.
	/// </summary>
	public class ForgePopupTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		/// <summary>
		/// A button that sends its screen's handler with itself.
		/// </summary>
		static GameObject SendingButton(string name, MonoBehaviour screen, string handler)
		{
			var button = new GameObject(name);
			button.transform.parent = screen.transform;
			button.AddComponent<BoxCollider>();
			UIButtonMessage message = button.AddComponent<UIButtonMessage>();
			message.target = screen.gameObject;
			message.functionName = handler;
			return button;
		}

		/// <summary>
		/// The forge's fuse sub-panel, on the panel's object: the main card's place, the six slots,
		/// the two change buttons.
		/// </summary>
		static FuseController Fuse(UIPanelController forge, CardSelector selector, GameObject infoCard, InfoCardController popup)
		{
			FuseController fuse = null;
			Panel("FusePanel", go =>
			{
				FuseController f = fuse = go.AddComponent<FuseController>();
				f.infoCardPrefab = infoCard;
				f.infoCardPos = Slots("InfoPos", f.transform, 1)[0];
				f.mediumCardPrefab = MediumCard("MediumCard");
				f.slotPosList = Slots("Slot", f.transform, 6);
				f.framesList = Slots("Frame", f.transform, 6).Select(t => t.gameObject.AddComponent<UISprite>()).ToArray();
				f.scController = selector;
				f.changeButton1 = SendingButton("ChangeButton1", f, "changeButtonHandler").GetComponent<UIButtonMessage>();
				f.changeButton2 = SendingButton("ChangeButton2", f, "changeButtonHandler").GetComponent<UIButtonMessage>();
				f.changeButton1.gameObject.AddComponent<UIImageButton>();
				f.splitButton = Build<UIButton>("SplitButton", f.transform, b => b.gameObject.AddComponent<BoxCollider>());
				f.panelController = forge;
				f.thisPanelController = go.GetComponent<UIPanelController>();
				f.infoCardController = popup;
				Fill(f);
			}).transform.parent = forge.transform;
			return fuse;
		}

		/// <summary>
		/// The forge's evolution sub-panel, on the panel's object: the two card places, the slot
		/// buttons, the split button.
		/// </summary>
		static EvolutionController Evolution(UIPanelController forge, CardSelector selector, GameObject infoCard, InfoCardController popup)
		{
			EvolutionController evol = null;
			Panel("EvolutionPanel", go =>
			{
				EvolutionController e = evol = go.AddComponent<EvolutionController>();
				e.infoCardPrefab = infoCard;
				e.infoCard1Pos = Slots("InfoPos1", e.transform, 1)[0];
				e.infoCard2Pos = Slots("InfoPos2", e.transform, 1)[0];
				e.scController = selector;
				e.evolChangeButton1Big = SendingButton("EvolChangeButton1Big", e, "changeButtonHandler").GetComponent<UIButtonMessage>();
				e.evolChangeButton2 = SendingButton("EvolChangeButton2", e, "changeButtonHandler");
				e.evolChangeButton2Big = SendingButton("EvolChangeButton2Big", e, "changeButtonHandler");
				e.evolChangeButton2Big.AddComponent<UISprite>();
				e.splitButton = Build<UIButton>("SplitButton", e.transform, b => b.gameObject.AddComponent<BoxCollider>());
				e.panelController = forge;
				e.thisPanelController = go.GetComponent<UIPanelController>();
				e.infoCardController = popup;
				Fill(e);
			}).transform.parent = forge.transform;
			return evol;
		}

		/// <summary>
		/// The collection screen, whose deck slots open the card popup, and the menu with the forge,
		/// whose fuse and evolution sub-panels are the tabs of a panel manager of its own; the
		/// popup's forge is that forge.
		/// </summary>
		static PanelCollectionController OpenCollection()
		{
			CardSelector selector = Selector();
			GameObject infoCard = InfoCardTemplate();
			// The slots' cards are shown and hidden by their screen only: a slot card hidden by its
			// screen's Start before its own Start would otherwise hide itself once first shown.
			infoCard.GetComponent<InfoCardController>().hideOnStart = false;
			// The card popup of the menu that the start built.
			InfoCardController popup = GameObject.Find("GUICamera").transform.FindChild("InfoCardPrefab").GetComponent<InfoCardController>();
			ForgePanelController forge = null;
			UIPanelController forgePanel = Panel("ForgePanel", go =>
			{
				UIPanelController self = go.GetComponent<UIPanelController>();
				forge = go.AddComponent<ForgePanelController>();
				forge.fuseController = Fuse(self, selector, infoCard, popup);
				forge.evolController = Evolution(self, selector, infoCard, popup);
				UIPanelController[] tabs = { forge.fuseController.GetComponent<UIPanelController>(), forge.evolController.GetComponent<UIPanelController>() };
				Build<UIPanelManager>("Tabs", go.transform, m => m.panels = tabs);
			});
			popup.forge = forge;
			// A deck slot: its art and price field under the root.
			GameObject slot = Template("ViewDeckItem");
			var item = slot.AddComponent<ViewDeckItem>();
			item.mainSprite = Sprite("Main", slot.transform);
			item.price = Build<IconTextFieldController>("Price", slot.transform, null);
			Fill(item);
			// The collection screen, as CollectionScreensTests builds it.
			PanelCollectionController collection = Build<PanelCollectionController>("CollectionPanel", null, c =>
			{
				c.deckView = Build<DeckPanelViewController>("Deck", c.transform, d =>
				{
					d.ViewCardItemPref = slot;
					d.gameObject.AddComponent<EqualizationStruct>();
				});
				c.dragCard = Build<DragCardController>("DragCard", c.transform, d => d.viewDeckItemPrefab = slot);
				c.infoCardController = popup;
			});
			Menu(Panel("PlayMenuPanel"), forgePanel);
			Engine.Frame();
			return collection;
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

		static ViewDeckItem DeckSlot(PanelCollectionController collection, string cardId)
		{
			return collection.deckView.hashCardsLists.Single(s => s.cardItem != null && s.cardItem.Id == cardId);
		}

		[Fact]
		public void ThePopupsFuseButtonOpensTheForgesFuseWithTheCardAsItsTarget()
		{
			Boot();
			// The forge opens at the fourth level (the data has two): the console's open-all switch.
			Profile.openAllPanels = true;
			PanelCollectionController collection = OpenCollection();
			InfoCardController popup = collection.infoCardController;
			// Frost_tower: a rare tower, with other towers to fuse into it.
			Card card = Profile.CurrentCollection["c3"];

			UICamera.Click(DeckSlot(collection, "c3").gameObject);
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
			Boot();
			Profile.openAllPanels = true;
			// A second Stone_tower from the shop, so the profile's Stone_tower can evolve.
			ITransaction bought = ProfileManager.Instance.BuyCard(Profile.GeneralShop["Stone_tower"]);
			Assert.True(bought.IsDone && bought.Error == null);
			PanelCollectionController collection = OpenCollection();
			InfoCardController popup = collection.infoCardController;
			Card card = Profile.CurrentCollection["c2"];

			UICamera.Click(DeckSlot(collection, "c2").gameObject);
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
			Boot();
			PanelCollectionController collection = OpenCollection();
			InfoCardController popup = collection.infoCardController;
			Func<string, bool[]> shown = id =>
			{
				UICamera.Click(DeckSlot(collection, id).gameObject);
				return new[] { popup.fuseButton.IsVisible, popup.evolButton.IsVisible };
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
			shown("c1");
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
