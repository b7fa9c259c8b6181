using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MenuTests : EngineFixture
	{
		static UIPanelController Panel(UIPanelManager manager, string name)
		{
			var go = new GameObject(name);
			go.transform.parent = manager.transform;
			go.SetActive(false);
			var tweens = go.AddComponent<UITweenContainer>();
			tweens.vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3 { target = go, duration = 0.1f, type = UITweenContainer.TweenVector3Types.Position, to = Vector3.one } };
			var panel = go.AddComponent<UIPanelController>();
			panel.tweenContainer = tweens;
			go.SetActive(true);
			return panel;
		}

		static UIPanelManager Menu(params string[] names)
		{
			var go = new GameObject("01_MainMenu");
			go.SetActive(false);
			var manager = go.AddComponent<UIPanelManager>();
			manager.panels = names.Select(n => Panel(manager, n)).ToArray();
			go.SetActive(true);
			Assert.True(Engine.RunUntil(() => manager.CurrentPanel != null && !manager.Changing, 50));
			return manager;
		}

		static void Go(UIPanelManager manager, System.Action request)
		{
			request();
			Assert.True(Engine.RunUntil(() => !manager.Changing, 50));
		}

		static UIImageCheckbox Tab(string name)
		{
			var go = new GameObject(name + "Tab");
			go.AddComponent<UISprite>();
			return go.AddComponent<UIImageCheckbox>();
		}

		static void Click(Component control)
		{
			control.gameObject.SendMessage("OnClick");
		}

		[Fact]
		public void BackFollowsTheBackPanelsAndTheDefaultPanelReturnsToTheFirst()
		{
			StartTests.Boot();
			UIPanelManager menu = Menu("PlayMenuPanel", "ShopPanel", "ForgePanel");

			Go(menu, () => menu.StartSetCurrentPanel("ShopPanel", "PlayMenuPanel"));
			Go(menu, () => menu.StartSetCurrentPanel("ForgePanel", "ShopPanel"));
			Go(menu, menu.Back);
			Assert.Equal("ShopPanel", menu.CurrentPanel.name);
			Go(menu, menu.Back);
			Assert.Equal("PlayMenuPanel", menu.CurrentPanel.name);
			// A panel with no back panel goes to none; Back with none does nothing.
			Go(menu, menu.Back);
			Assert.Null(menu.CurrentPanel);
			menu.Back();
			Assert.False(menu.Changing);

			Go(menu, () => menu.StartSetCurrentPanel(2));
			Go(menu, menu.SetDefaultPanel);
			Assert.Equal("PlayMenuPanel", menu.CurrentPanel.name);
			Assert.Equal(0, menu.CurrentPanelIndex);
		}

		[Fact]
		public void ATabSwitchesToItsPanelAndTheTabsFollowTheCurrentPanel()
		{
			StartTests.Boot();
			UIPanelManager menu = Menu("Tower", "Enchant");
			var go = new GameObject("Tabs");
			go.SetActive(false);
			var tabs = go.AddComponent<UITabControl>();
			tabs.panelManager = menu;
			tabs.tabs = menu.panels.Select(p => new UITabControl.TabLink { panelName = p.name, checkbox = Tab(p.name) }).ToArray();
			go.SetActive(true);
			UIImageCheckbox tower = tabs.tabs[0].checkbox, enchant = tabs.tabs[1].checkbox;
			tower.SetState(true);
			enchant.SetState(false);

			Click(enchant);
			Assert.True(menu.Changing);
			Assert.False(tower.isEnabled || enchant.isEnabled);
			Assert.True(Engine.RunUntil(() => !menu.Changing, 50));
			Assert.Equal("Enchant", menu.CurrentPanel.name);
			Assert.True(enchant.isChecked && !tower.isChecked);
			Assert.True(tower.isEnabled && enchant.isEnabled);

			// A switch made elsewhere checks its tab.
			Go(menu, () => menu.StartSetCurrentPanel("Tower"));
			Assert.True(tower.isChecked && !enchant.isChecked);
		}

		[Fact]
		public void ATweenContainerPlaysItsTweensOverFramesLocksTheUIAndPlaysBack()
		{
			var target = new GameObject("Card");
			var sprite = target.AddComponent<UISprite>();
			var go = new GameObject("Tweens");
			go.SetActive(false);
			var container = go.AddComponent<UITweenContainer>();
			container.lockUI = true;
			container.vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3 { target = target, duration = 0.2f, delay = 0.1f, type = UITweenContainer.TweenVector3Types.Position, from = Vector3.zero, to = new Vector3(0, 50, 0) } };
			container.colorTweens = new[] { new UITweenContainer.TargetTweenColor { target = target, duration = 0.1f, from = Color.white, to = Color.red } };
			go.SetActive(true);
			int finished = 0;
			container.AllTweensFinished += (s, e) => finished++;

			container.Play(false);
			Assert.True(container.Playing && GUIUtils.IsLocked);
			Engine.Frames(4);
			Assert.InRange(target.transform.localPosition.y, 0.01f, 49.99f);
			Assert.True(Engine.RunUntil(() => !container.Playing, 50));
			Assert.Equal(1, finished);
			Assert.False(GUIUtils.IsLocked);
			Assert.Equal(new Vector3(0, 50, 0), target.transform.localPosition);
			Assert.Equal(Color.red, sprite.color);

			container.Play(true);
			Assert.True(container.Forward);
			Assert.True(Engine.RunUntil(() => !container.Playing, 50));
			Assert.Equal(2, finished);
			Assert.Equal(Vector3.zero, target.transform.localPosition);
			Assert.Equal(Color.white, sprite.color);
		}

		[Fact]
		public void TheWaitMessageLocksTheUIWhileAWatchedRequestIsPendingAndIsDroppedOffline()
		{
			StartTests.Boot();
			Engine.Frames(2);
			// Offline the menu's wait manager removes itself.
			Assert.Null(WaitMessageManager.Instance);

			TransactionManager.Instance.settings.name = "Online";
			// Heard before the manager hears it: what a request's end finds shown.
			var shownAtEnd = new List<bool>();
			ProfileManager.Instance.TransactionCreated += t => t.Done += d => shownAtEnd.Add(MessageBoxManager.Instance.WaitShowing && GUIUtils.IsLocked);
			WaitMessageManager wait = SceneObject<WaitMessageManager>("WaitMessageManager", w => w.delay = 0f);
			Engine.Frame();
			var lockedWhenSent = new List<bool>();
			ProfileManager.Instance.TransactionCreated += t => lockedWhenSent.Add(GUIUtils.IsLocked);

			Assert.Null(ProfileManager.Instance.SetPlayerName("Waiting").Error);
			ProfileManager.Instance.DoPing();
			Assert.Equal(new[] { true, false }, lockedWhenSent);
			Assert.False(GUIUtils.IsLocked);

			// A request that stays pending past the delay shows the wait message until it ends.
			TransactionManager.Instance.Lock(false);
			ITransaction pending = ProfileManager.Instance.SetPlayerName("Pending");
			Assert.True(Engine.RunUntil(() => pending.IsDone, 20));
			Assert.Equal(new[] { false, false, true }, shownAtEnd);
			Assert.False(MessageBoxManager.Instance.WaitShowing);
			Assert.False(GUIUtils.IsLocked);
			Assert.NotNull(wait);
		}

		[Fact]
		public void AMessageBoxButtonsResultReachesTheCallersHandler()
		{
			StartTests.Boot();
			MessageBoxManager boxes = MessageBoxManager.Instance;
			var results = new List<string>();

			int id = boxes.Show("Exit", "Leave?", "Cancel", null, "Yes", (s, e) => results.Add(e.ClikedButton));
			MessageBoxController box = OpenBox();
			boxes.SetRedButtonMSBox(id, false, false, true);
			Engine.Frame();
			Assert.Equal("Leave?", box.messageLabel.text);
			Assert.False(box.buttonCenter.IsVisible);
			Assert.Equal(boxes.redButtonColor, box.buttonRight.background.color);
			// With two buttons shown the tint does not close the box.
			Click(box.tint);
			Click(box.buttonRight);
			Engine.Frame();
			Assert.Equal(new[] { "ButtonRight" }, results);
			Assert.False(box);

			// With one button the tint gives that button's result.
			boxes.Show("Info", "Done", null, "OK", null, (s, e) => results.Add(e.ClikedButton));
			Click(OpenBox().tint);
			Assert.Equal(new[] { "ButtonRight", "ButtonCenter" }, results);
		}

		[Fact]
		public void TheTradeDialogOffersToBuyWhatThePlayerCanPayAndTheBuyReachesTheProfile()
		{
			StartTests.Boot();
			com.fenbenix.td.model.Profile profile = ProfileManager.Instance.Profile;
			com.fenbenix.td.model.Card stone = profile.GeneralShop["Stone_tower"];
			int silver = profile.Silver, price = stone.Params.PriceInShop;
			Assert.Equal(Currency.Silver, stone.Params.CurrencyInShop);
			var results = new List<string>();
			System.EventHandler<ResultEventArgs> buy = (s, e) =>
			{
				results.Add("buy " + e.ClikedButton);
				if (e.ClikedButton == "ButtonRight")
				{
					Assert.Null(ProfileManager.Instance.BuyCard((com.fenbenix.td.model.Card)e.Content).Error);
				}
			};
			System.EventHandler<ResultEventArgs> notEnough = (s, e) => results.Add("not enough " + e.ClikedButton);

			MessageBoxManager.Instance.ShowTradeDialog(stone, buy, null, notEnough);
			Click(OpenBox().buttonRight);
			Engine.Frame();
			Assert.Equal(silver - price, profile.Silver);

			profile.Silver = price - 1;
			MessageBoxManager.Instance.ShowTradeDialog(stone, buy, null, notEnough);
			MessageBoxController box = OpenBox();
			Assert.Equal(Localization.instance.Get("#NOT_ENOUGHT_SILVER"), box.messageLabel.text);
			Click(box.buttonRight);
			Assert.Equal(new[] { "buy ButtonRight", "not enough ButtonRight" }, results);
		}

		static MessageBoxController OpenBox()
		{
			return MessageBoxManager.Instance.GetComponentsInChildren<MessageBoxController>().Single(b => b.gameObject.activeInHierarchy);
		}

		[Fact]
		public void TheSettingsDialogsVolumesAreKeptAndReadOnTheNextStart()
		{
			StartTests.Boot();
			SettingsMessageBoxController settings = ShowSettings();
			int closed = 0;
			MessageBoxManager.Instance.onClose += (s, e) => closed++;

			Slider(settings, "SliderMusic").sliderValue = 0.3f;
			Click(settings.transform.FindChild("VolumeIco"));
			Slider(settings, "SliderVoice").sliderValue = 0f;
			Assert.Equal(0.3f, AudioManager.Instance.MusicVolume);
			Assert.True(AudioManager.Instance.SoundMute && AudioManager.Instance.VoiceMute);
			Assert.Equal(0f, NGUITools.soundVolume);
			Click(settings.transform.FindChild("CloseBtn"));
			Engine.Frame();
			Assert.False(settings);
			Assert.False(SettingsMessageBoxController.IsShowed);
			Assert.Equal(1, closed);

			Engine.Reset();
			StartTests.Boot();
			Engine.Frame();
			Assert.Equal(0.3f, AudioManager.Instance.MusicVolume);
			Assert.True(AudioManager.Instance.SoundMute && AudioManager.Instance.VoiceMute);
			settings = ShowSettings();
			Engine.Frame();
			Assert.Equal(0.3f, Slider(settings, "SliderMusic").sliderValue);
			Assert.Equal(0f, Slider(settings, "SliderVolume").sliderValue);
			Assert.True(settings.transform.FindChild("LineVolume").GetComponent<UISprite>().enabled);
			// Unmuting brings back the kept volume.
			Click(settings.transform.FindChild("VolumeIco"));
			Assert.False(AudioManager.Instance.SoundMute);
			Assert.Equal(AudioManager.Instance.SoundVolume, Slider(settings, "SliderVolume").sliderValue);
			Click(settings.transform.FindChild("CloseBtn"));
			Assert.False(SettingsMessageBoxController.IsShowed);
		}

		static SettingsMessageBoxController ShowSettings()
		{
			MessageBoxManager.Instance.ShowSettings(GlobalModes.Menu);
			Assert.True(SettingsMessageBoxController.IsShowed);
			return MessageBoxManager.Instance.GetComponentsInChildren<SettingsMessageBoxController>().Single(b => b.gameObject.activeInHierarchy);
		}

		static UISlider Slider(Component dialog, string name)
		{
			return dialog.transform.FindChild(name).GetComponent<UISlider>();
		}
	}
}
