/*
 * Tests the settings dialog (resolution list, fullscreen, reset, profile and exit), the login
 * dialog, the shop with its trade dialog, and the level info over the map, driving each with
 * clicks as the UI would deliver them. Click, OpenBox, OpenMap, OpenOverMap and Shown are imported
 * from MenuScreens2Tests. This class's own two-argument Find hides the imported name, so
 * scene-wide searches are called through MenuScreens2Tests. The constructor clears the settings
 * dialog's static flag before each test, and disposal puts the screen back to 1024x768 windowed.
 * Tests that reset the engine and boot again check what the next start reads from the kept
 * profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScreens2Tests;

namespace Game.Tests
{
	public class MenuScreensTests : EngineFixture, IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts with the flag cleared.
		/// </summary>
		public MenuScreensTests()
		{
			// A static kept by the game across scenes; a fresh engine starts with no dialog shown.
			SettingsMessageBoxController.IsShowed = false;
		}

		/// <summary>
		/// Tests change the resolution, and the next test expects 1024x768 windowed. The fixture's
		/// own Dispose then runs after the resolution is restored.
		/// </summary>
		void IDisposable.Dispose()
		{
			Screen.SetResolution(1024, 768, false);
			Dispose();
		}

		/// <summary>
		/// Single throws unless exactly one active dialog of that type exists, which also checks
		/// that no other is left open.
		/// </summary>
		static T Open<T>() where T : Component
		{
			return MessageBoxManager.Instance.GetComponentsInChildren<T>().Single(b => b.gameObject.activeInHierarchy);
		}

		/// <summary>
		/// One frame passes between showing the dialog and searching for it.
		/// </summary>
		static SettingsMessageBoxController ShowSettings(GlobalModes mode)
		{
			MessageBoxManager.Instance.ShowSettings(mode);
			Engine.Frame();
			return Open<SettingsMessageBoxController>();
		}

		/// <summary>
		/// Searches only below the given dialog. FindChild also accepts a slash-separated path, as
		/// used for the fullscreen label.
		/// </summary>
		static Transform Find(Component dialog, string name)
		{
			return dialog.transform.FindChild(name);
		}

		[Fact]
		public void TheSettingsResolutionChangeIsAskedFirstAndTheFullscreenButtonSwitchesTheScreen()
		{
			StartTests.Boot();
			SettingsMessageBoxController settings = ShowSettings(GlobalModes.Menu);
			UIPopupListExt popup = Find(settings, "ResolutionPopup").GetComponent<UIPopupListExt>();
			Assert.Equal(ScreenResolutionManager.SupportedResolutions.Keys, popup.items);
			// The starting resolution matches the one that disposal restores.
			Assert.Equal("1024x768", popup.selection);

			// The list is opened by its button; a pick in the list asks first, and Cancel keeps the size.
			Click(Find(settings, "ResolutionButton"));
			Assert.True(popup.isOpen);
			// Choosing an item closes the list but does not apply it yet: a confirmation box opens
			// first.
			popup.Choose("1280x720");
			Assert.False(popup.isOpen);
			Assert.Equal(Localization.instance.Get("#RESOLUTION_CHANGE_MESSAGE"), OpenBox().messageLabel.text);
			// The left button cancels, so both the screen and the popup keep 1024x768.
			Click(OpenBox().buttonLeft);
			Engine.Frame();
			Assert.Equal(1024, Screen.width);
			Assert.Equal("1024x768", popup.selection);

			Click(Find(settings, "ResolutionButton"));
			popup.Choose("1280x720");
			Click(OpenBox().buttonRight);
			Engine.Frame();
			Assert.Equal("1280x720", ScreenResolutionManager.Instance.CurrentResolutionKey);
			Assert.Equal("1280x720", popup.selection);
			Assert.Equal(1280, Screen.width);

			// Switching to fullscreen keeps the chosen 1280 width, and the button's label changes
			// to offer windowed mode.
			Click(Find(settings, "FullscreenButton"));
			Engine.Frame();
			Assert.True(Screen.fullScreen);
			Assert.True(Find(settings, "FullscreenButton").GetComponent<UIImageCheckbox>().isChecked);
			Assert.Equal(Localization.instance.Get("#TURN_TO_WINDOWED"), Find(settings, "FullscreenButton/FullscreenButtonLabel").GetComponent<UILabel>().text);
			Assert.Equal(1280, Screen.width);
			Click(Find(settings, "CloseBtn"));
			Assert.False(SettingsMessageBoxController.IsShowed);
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheSettingsResetAsksThenResetsTheProfileAndReloadsTheMenu()
		{
			StartTests.Boot();
			// The changed name shows whether the reset replaced the profile.
			ProfileManager.Instance.SetPlayerName("Changed");
			SettingsMessageBoxController settings = ShowSettings(GlobalModes.Menu);
			bool menuLoaded = false;
			LevelManager.Instance.MenuLoaded += (s, e) => menuLoaded = true;

			// Cancel shows the settings again.
			Click(Find(settings, "ResetButton"));
			// While the confirmation is shown, the settings panel is disabled and its close
			// button's collider is off.
			Assert.False(settings.GetComponent<UIPanel>().enabled);
			Assert.False(Find(settings, "CloseBtn").collider.enabled);
			Click(OpenBox().buttonLeft);
			Engine.Frame();
			Assert.True(settings.GetComponent<UIPanel>().enabled && SettingsMessageBoxController.IsShowed);

			Click(Find(settings, "ResetButton"));
			// Confirming resets the profile and reloads the menu. The dialog is destroyed with
			// that reload, which is why the next assert tests the destroyed object as false.
			Click(OpenBox().buttonRight);
			Assert.True(Engine.RunUntil(() => menuLoaded, 500));
			Assert.False(settings);
			Assert.False(SettingsMessageBoxController.IsShowed);
			Assert.NotEqual("Changed", ProfileManager.Instance.Profile.Name);
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheSettingsProfileButtonAsksAndClosesAndTheExitAsksWithARedExitGameButtonThatQuits()
		{
			StartTests.Boot();
			SettingsMessageBoxController settings = ShowSettings(GlobalModes.Menu);
			Click(Find(settings, "ProfileButton"));
			Click(OpenBox().buttonRight);
			Engine.Frame();
			Assert.False(settings);

			// In session mode the reset button is hidden.
			settings = ShowSettings(GlobalModes.Session);
			Assert.False(Find(settings, "ResetButton").gameObject.activeSelf);
			Click(Find(settings, "ExitButton"));
			MessageBoxController box = OpenBox();
			Assert.Equal(MessageBoxManager.Instance.redButtonColor, box.buttonCenter.background.color);
			Click(box.buttonCenter);
			// After checking the quit request, the test clears it again.
			Assert.True(Application.quitRequested);
			Application.CancelQuit();
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheLoginDialogShownByTheDialogsManagerConfirmsTheAcceptedNameAndCloses()
		{
			StartTests.Boot();
			int confirmed = 0;
			MessageBoxManager.Instance.ShowLoginDialog((s, e) => confirmed++);
			Engine.Frame();
			LoginDialogController dialog = Open<LoginDialogController>();
			// The name is typed one character at a time, as OnGUI key events.
			foreach (char ch in "Hero")
			{
				GUI.SendOnGUI(Event.Key(KeyCode.None, ch));
			}
			// The accept button becomes visible only once a name has been typed, so the test waits
			// for it.
			Assert.True(Engine.RunUntil(() => dialog.acceptButton.IsVisible, 200));

			Click(dialog.acceptButton);
			Engine.Frame();
			Assert.Equal(1, confirmed);
			Assert.False(dialog);
			Assert.Equal("Hero", ProfileManager.Instance.Profile.Name);
			Assert.Empty(Errors);
		}
		/// <summary>
		/// The card of the shop's list that shows a card of the given kind.
		/// </summary>
		static MediumCardController ShopCard(ShopPanelController shop, Cards key)
		{
			// Single throws if the list holds that kind of card zero times or more than once.
			return shop.boosters.Items.Select(i => i.GetComponent<MediumCardController>()).Single(c => c.Card.Key == key);
		}

		[Fact]
		public void TheShopListsTheShopCardsAndAClickedCardIsBoughtThroughTheTradeDialog()
		{
			OpenOverMap("ShopButton", "ShopPanel");
			ShopPanelController shop = MenuScreens2Tests.Find("ShopPanel").GetComponent<ShopPanelController>();
			com.fenbenix.td.model.Profile profile = ProfileManager.Instance.Profile;
			Assert.Equal("Boosters", shop.shopTabControl.panelManager.CurrentPanel.name);
			// Opening the shop clears the NewShop flag. The true passed in is only the default
			// used when no value is stored.
			Assert.False(profile.Get("NewShop", true));
			MediumCardController stone = ShopCard(shop, Cards.Stone_tower);
			// One list item is expected for each shop card in these five categories.
			Assert.Equal(profile.GetShopCards(CardCategories.Tower, CardCategories.Magic, CardCategories.Enchant, CardCategories.Booster, CardCategories.Chest).Length, shop.boosters.Items.Count);
			int silver = profile.Silver, price = stone.Card.Params.PriceInShop;

			// The card's info button shows it on the menu's card popup.
			UICamera.Click(stone.infoButton.gameObject);
			Assert.Same(stone.Card, shop.infoCardController.CurrentCard);
			UICamera.Click(stone.gameObject);
			UICamera.Click(Open<TradeDialogController>().buttonRight.gameObject);
			Engine.Frame();
			// A buy takes exactly the shop price. For example, 1000 silver and a price of 150
			// leave 850.
			Assert.Equal(silver - price, profile.Silver);
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheConsolesOfferIsBoughtAtItsPriceThenTooLittleSilverIsAnsweredByTheShopsDialogAndTheNextStartReadsTheBuy()
		{
			OpenMap();
			// The console command sets up the special offer that the shop then shows on
			// L_Air_tower.
			HostConsole.Type(HostConsole.Create(), "updatespecialoffer");
			Click("LevelSelectPanel/Buttons/ShopButton");
			Shown(SecondaryMenu, "ShopPanel");
			ShopPanelController shop = MenuScreens2Tests.Find("ShopPanel").GetComponent<ShopPanelController>();
			com.fenbenix.td.model.Profile profile = ProfileManager.Instance.Profile;
			MediumCardController offer = ShopCard(shop, Cards.L_Air_tower);
			Assert.True(offer.SpecialOfferVisible);
			int silver = profile.Silver, price = offer.Card.Params.PriceInShop;
			Assert.Equal(200, price);

			UICamera.Click(offer.gameObject);
			UICamera.Click(Open<TradeDialogController>().buttonRight.gameObject);
			Engine.Frame();
			Assert.Equal(silver - price, profile.Silver);
			// After the purchase, the offer leaves both the personal shop and the list.
			Assert.Empty(profile.PersonalShop);
			Assert.DoesNotContain(shop.boosters.Items, i => i.GetComponent<MediumCardController>().Card.Key == Cards.L_Air_tower);

			// Stone_tower costs more than is left: the dialog says so, and its Shop button opens the Money tab.
			int cards = profile.CurrentCollection.Count;
			UICamera.Click(ShopCard(shop, Cards.Stone_tower).gameObject);
			TradeDialogController dialog = Open<TradeDialogController>();
			Assert.Equal(Localization.instance.Get("#NOT_ENOUGHT_SILVER"), dialog.messageLabel.text);
			UICamera.Click(dialog.buttonRight.gameObject);
			Shown(shop.shopTabControl.panelManager, "Money");
			// The refused purchase changes neither the silver nor the collection.
			Assert.Equal(silver - price, profile.Silver);
			Assert.Equal(cards, profile.CurrentCollection.Count);
			Assert.Empty(Errors);

			// A fresh engine and boot check that the purchase and the emptied personal shop were
			// kept.
			Engine.Reset();
			StartTests.Boot();
			Assert.Equal(silver - price, ProfileManager.Instance.Profile.Silver);
			Assert.Contains(ProfileManager.Instance.Profile.CurrentCollection.Values, c => c.Key == Cards.L_Air_tower);
			Assert.Empty(ProfileManager.Instance.Profile.PersonalShop);
		}

		[Fact]
		public void TheLevelInfosPlayLoadsTheShownLevelWithATowerInTheDeck()
		{
			OpenMap();
			bool loaded = false;
			LevelManager.Instance.LevelLoaded += (s, e) => loaded = true;

			Click("Map/Level01/Level01");
			Shown(SecondaryMenu, "LevelInfoPanel");
			LevelInfoController info = LevelMapTests.Info;
			// The info panel shows the statistic of the profile's last level.
			Assert.Equal(ProfileManager.Instance.Profile.GetLastLevel(), info.LevelStatistic);
			// The level's name, its two goals and its two kinds of enemies.
			Assert.Equal(Localization.instance.Get("#LEVEL_L1"), info.title.text);
			Assert.True(info.achieve1.isVisible && info.achieve2.isVisible);
			Assert.Equal(2, info.enemies.GetComponentsInChildren<WaveIconController>().Count(i => i.IsVisible));
			// The deck on the info panel already holds a tower, so its tower slot is not free.
			Assert.False(MenuScreens2Tests.Find("LevelInfoPanel/Deck").GetComponent<DeckPanelViewController>().IsTypeFree(CardCategories.Tower));
			Click("LevelInfoPanel/LevelInfo/play");
			Assert.True(Engine.RunUntil(() => loaded, 500));
			// The scene that loads is the one named by the shown level.
			Assert.Equal(info.LevelStatistic.LevelSL.sceneName, Application.loadedLevelName);
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheLevelInfosBackClosesItOverTheMapWhosePointsOpenItAgain()
		{
			OpenMap();
			Click("Map/Level01/Level01");
			Shown(SecondaryMenu, "LevelInfoPanel");

			Click("LevelInfoPanel/BackButton");
			Assert.True(Engine.RunUntil(() => !SecondaryMenu.Changing && SecondaryMenu.CurrentPanel == null, 100), "the level info did not close");
			Assert.Equal("LevelSelectPanel", MainMenu.CurrentPanel.name);
			// Closing the info leaves the main menu on the map with its level point still enabled,
			// so the same click opens the info again.
			Assert.True(MenuScreens2Tests.Find("Map/Level01/Level01").GetComponent<UIButtonController>().isEnabled);
			Click("Map/Level01/Level01");
			Shown(SecondaryMenu, "LevelInfoPanel");
			Assert.Empty(Errors);
		}
	}
}
