using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.xml;
using UnityEngine;
using Xunit;
using M = Game.Tests.MenuScreens2Tests;

namespace Game.Tests
{
	public class MenuTests : EngineFixture, IDisposable
	{
		static void Click(Component control)
		{
			control.gameObject.SendMessage("OnClick");
		}

		/// <summary>
		/// The main menu that the start built: Play opened the map, with the play menu to go back
		/// to; the level info's score button opens the leaderboard, with the map to go back to.
		/// Back follows them through their Back buttons; the play menu has none to go back to.
		/// </summary>
		[Fact]
		public void BackFollowsTheBackPanelsAndTheDefaultPanelReturnsToTheFirst()
		{
			M.OpenMap();
			UIPanelManager menu = M.MainMenu;
			M.Click("Map/Level01/Level01");
			M.Shown(M.SecondaryMenu, "LevelInfoPanel");
			M.Click("LevelInfoPanel/ScoreButton");
			M.Shown(menu, "ScorePanel");

			M.Click("ScorePanel/BackButton");
			M.Shown(menu, "LevelSelectPanel");
			M.Click("LevelSelectPanel/BackButton");
			M.Shown(menu, "PlayMenuPanel");
			// A panel with no back panel goes to none; Back with none does nothing.
			menu.Back();
			Assert.True(Engine.RunUntil(() => !menu.Changing, 50));
			Assert.Null(menu.CurrentPanel);
			menu.Back();
			Assert.False(menu.Changing);

			// No button of the start asks for a panel by index or for the default panel: asked of the menu itself.
			menu.StartSetCurrentPanel(menu.GetPanelIndexByName("AchievesPanel"));
			M.Shown(menu, "AchievesPanel");
			Assert.NotEqual(0, menu.CurrentPanelIndex);
			menu.SetDefaultPanel();
			M.Shown(menu, "PlayMenuPanel");
			Assert.Equal(0, menu.CurrentPanelIndex);
			Assert.Empty(Errors);
		}

		/// <summary>
		/// The shop's tab strip that the start built, over its Boosters and Money tabs (whose panels
		/// have no tweens: a switch runs inside the click).
		/// </summary>
		[Fact]
		public void ATabSwitchesToItsPanelAndTheTabsFollowTheCurrentPanel()
		{
			M.OpenOverMap("ShopButton", "ShopPanel");
			ShopPanelController shop = M.Find("ShopPanel").GetComponent<ShopPanelController>();
			UIPanelManager menu = shop.shopTabControl.panelManager;
			UIImageCheckbox boosters = M.Find("ShopPanel/TabStrip/BoostersTab").GetComponent<UIImageCheckbox>();
			UIImageCheckbox money = M.Find("ShopPanel/TabStrip/MoneyTab").GetComponent<UIImageCheckbox>();
			M.Shown(menu, "Boosters");
			Assert.True(boosters.isChecked && !money.isChecked);
			// What the tabs are as each switch starts.
			var lockedWhileChanging = new List<bool>();
			menu.StartChanging += (s, e) => lockedWhileChanging.Add(menu.Changing && !boosters.isEnabled && !money.isEnabled);

			// A switch made elsewhere checks its tab: the trade dialog's Shop button, for a card the
			// silver does not cover, opens the Money tab.
			ProfileManager.Instance.Profile.Silver = 0;
			UICamera.Click(shop.boosters.Items.Select(i => i.GetComponent<MediumCardController>()).First(c => c.Card.Key == com.fenbenix.td.core.Cards.Stone_tower).gameObject);
			UICamera.Click(MessageBoxManager.Instance.GetComponentsInChildren<TradeDialogController>().Single(b => b.gameObject.activeInHierarchy).buttonRight.gameObject);
			M.Shown(menu, "Money");
			Assert.True(money.isChecked && !boosters.isChecked);

			M.Click("ShopPanel/TabStrip/BoostersTab");
			M.Shown(menu, "Boosters");
			Assert.True(boosters.isChecked && !money.isChecked);
			Assert.True(boosters.isEnabled && money.isEnabled);
			Assert.Equal(new[] { true, true }, lockedWhileChanging);
			Assert.Empty(Errors);
		}

		/// <summary>
		/// No tween container the start builds has a delayed tween or locks the UI (the comics'
		/// frames fade by colour, the panels slide by alpha): the container's rules are checked on
		/// one of its own.
		/// </summary>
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

		void IDisposable.Dispose()
		{
			ConnectionController.Settings = ConnectionController.OFFLINE_SETTINGS;
			ConnectionController.ServerWorker = new WorkerSettings { name = "Server", type = WorkerTypes.Mock, address = "serverAddress", requestFormat = FormatTypes.Json };
			Dispose();
		}

		/// <summary>
		/// The start's online settings, its server worker reaching the stand-in server at a free
		/// loopback port, which answers each action through the game's own MockServer dispatch
		/// (as OnlineTests' server does).
		/// </summary>
		static LocalGameServer ServeOnline()
		{
			var go = new GameObject("GameServer");
			UnityEngine.Object.DontDestroyOnLoad(go);
			LocalGameServer server = go.AddComponent<LocalGameServer>();
			server.answer = r =>
			{
				var type = (ServerActionTypes)Enum.Parse(typeof(ServerActionTypes), r.Action);
				object result = null;
				Exception error = null;
				MockServer.DoneHandler done = (id, answer, e) => { result = answer; error = e; };
				MockServer.Instance.Done += done;
				MockServer.Instance.StartProcessing("online", type, r.Data);
				MockServer.Instance.Done -= done;
				Assert.Null(error);
				return result as string ?? SerializeUtility.Obj2JsonStr(result);
			};
			server.Listen();
			ConnectionController.Settings = ConnectionController.ONLINE_SETTINGS;
			ConnectionController.ServerWorker = new WorkerSettings { name = "Server", type = WorkerTypes.HTTP, address = server.Address, requestFormat = FormatTypes.Json };
			return server;
		}

		/// <summary>
		/// The menu's wait manager that the start built: offline it removes itself; online it stays
		/// and locks the UI for a watched request, showing the wait message once the request has
		/// been pending past its delay (the server answering late).
		/// </summary>
		[Fact]
		public void TheWaitMessageLocksTheUIWhileAWatchedRequestIsPendingAndIsDroppedOffline()
		{
			StartTests.Boot();
			Engine.Frames(2);
			Assert.Null(WaitMessageManager.Instance);

			Engine.Reset();
			LocalGameServer server = ServeOnline();
			StartTests.Boot();
			Engine.Frames(2);
			Assert.NotNull(WaitMessageManager.Instance);
			var lockedWhenSent = new List<bool>();
			ProfileManager.Instance.TransactionCreated += t => lockedWhenSent.Add(GUIUtils.IsLocked);

			// The name locks the UI as it is sent, the ping (not watched) does not; each unlocks as
			// it is answered.
			ITransaction named = ProfileManager.Instance.SetPlayerName("Waiting");
			Assert.True(Engine.RunUntil(() => named.IsDone, 200), "the name was not answered");
			Assert.Null(named.Error);
			Assert.False(GUIUtils.IsLocked);
			ITransaction ping = ProfileManager.Instance.DoPing();
			Assert.True(Engine.RunUntil(() => ping.IsDone, 200), "the ping was not answered");
			Assert.Equal(new[] { true, false }, lockedWhenSent);
			Assert.False(GUIUtils.IsLocked);

			// A request the server answers late shows the wait message past the delay, until it ends.
			server.enabled = false;
			ITransaction pending = ProfileManager.Instance.SetPlayerName("Pending");
			Assert.True(Engine.RunUntil(() => MessageBoxManager.Instance.WaitShowing, 100), "no wait message");
			Engine.Frames(5);
			Assert.False(pending.IsDone);
			Assert.True(MessageBoxManager.Instance.WaitShowing && GUIUtils.IsLocked);
			server.enabled = true;
			Assert.True(Engine.RunUntil(() => pending.IsDone, 200), "the late name was not answered");
			Assert.Null(pending.Error);
			Assert.False(MessageBoxManager.Instance.WaitShowing);
			Assert.False(GUIUtils.IsLocked);
			Assert.Equal("Pending", ProfileManager.Instance.Profile.Name);
			Assert.Empty(Errors);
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
