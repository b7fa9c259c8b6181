using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MenuScreensTests : EngineFixture, IDisposable
	{
		/// <summary>
		/// Every error and exception logged while the test runs (handlers called by messages log
		/// their exceptions instead of throwing).
		/// </summary>
		readonly List<string> _errors = new List<string>();

		public MenuScreensTests()
		{
			Debug.Logged += Logged;
			// A static kept by the game across scenes; a fresh engine starts with no dialog shown.
			SettingsMessageBoxController.IsShowed = false;
		}

		void Logged(string text, LogType type)
		{
			if (type == LogType.Error || type == LogType.Exception)
			{
				_errors.Add(text);
			}
		}

		void IDisposable.Dispose()
		{
			Debug.Logged -= Logged;
			Screen.SetResolution(1024, 768, false);
			Dispose();
		}

		static void Click(Component control)
		{
			control.gameObject.SendMessage("OnClick");
		}

		static T Open<T>() where T : Component
		{
			return MessageBoxManager.Instance.GetComponentsInChildren<T>().Single(b => b.gameObject.activeInHierarchy);
		}

		static MessageBoxController OpenBox()
		{
			return MessageBoxManager.Instance.GetComponentsInChildren<MessageBoxController>().Single(b => b.gameObject.activeInHierarchy && !(b is TradeDialogController));
		}

		static SettingsMessageBoxController ShowSettings(GlobalModes mode)
		{
			MessageBoxManager.Instance.ShowSettings(mode);
			Engine.Frame();
			return Open<SettingsMessageBoxController>();
		}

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
			Assert.Equal("1024x768", popup.selection);

			// The list is opened by its button; a choice asks first, and Cancel keeps the size.
			Click(Find(settings, "ResolutionButton"));
			Assert.True(popup.isOpen);
			popup.selection = "1280x720";
			Assert.False(popup.isOpen);
			Assert.Equal(Localization.instance.Get("#RESOLUTION_CHANGE_MESSAGE"), OpenBox().messageLabel.text);
			Click(OpenBox().buttonLeft);
			Engine.Frame();
			Assert.Equal(1024, Screen.width);
			Assert.Equal("1024x768", popup.selection);

			Click(Find(settings, "ResolutionButton"));
			popup.selection = "1280x720";
			Click(OpenBox().buttonRight);
			Engine.Frame();
			Assert.Equal("1280x720", ScreenResolutionManager.Instance.CurrentResolutionKey);
			Assert.Equal("1280x720", popup.selection);

			Click(Find(settings, "FullscreenButton"));
			Engine.Frame();
			Assert.True(Screen.fullScreen);
			Assert.True(Find(settings, "FullscreenButton").GetComponent<UIImageCheckbox>().isChecked);
			Assert.Equal(Localization.instance.Get("#TURN_TO_WINDOWED"), Find(settings, "FullscreenButton/FullscreenButtonLabel").GetComponent<UILabel>().text);
			Assert.Equal(1280, Screen.width);
			Click(Find(settings, "CloseBtn"));
			Assert.False(SettingsMessageBoxController.IsShowed);
			Assert.Empty(_errors);
		}

		[Fact]
		public void TheSettingsResetAsksThenResetsTheProfileAndReloadsTheMenu()
		{
			StartTests.Boot();
			ProfileManager.Instance.SetPlayerName("Changed");
			SettingsMessageBoxController settings = ShowSettings(GlobalModes.Menu);
			bool menuLoaded = false;
			LevelManager.Instance.MenuLoaded += (s, e) => menuLoaded = true;

			// Cancel shows the settings again.
			Click(Find(settings, "ResetButton"));
			Assert.False(settings.GetComponent<UIPanel>().enabled);
			Assert.False(Find(settings, "CloseBtn").collider.enabled);
			Click(OpenBox().buttonLeft);
			Engine.Frame();
			Assert.True(settings.GetComponent<UIPanel>().enabled && SettingsMessageBoxController.IsShowed);

			Click(Find(settings, "ResetButton"));
			Click(OpenBox().buttonRight);
			Assert.True(Engine.RunUntil(() => menuLoaded, 500));
			Assert.False(settings);
			Assert.False(SettingsMessageBoxController.IsShowed);
			Assert.NotEqual("Changed", ProfileManager.Instance.Profile.Name);
			Assert.Empty(_errors);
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

			settings = ShowSettings(GlobalModes.Session);
			Assert.False(Find(settings, "ResetButton").gameObject.activeSelf);
			Click(Find(settings, "ExitButton"));
			MessageBoxController box = OpenBox();
			Assert.Equal(MessageBoxManager.Instance.redButtonColor, box.buttonCenter.background.color);
			Click(box.buttonCenter);
			Assert.True(Application.quitRequested);
			Application.CancelQuit();
			Assert.Empty(_errors);
		}

		[Fact]
		public void TheLoginDialogShownByTheDialogsManagerConfirmsTheAcceptedNameAndCloses()
		{
			StartTests.Boot();
			int confirmed = 0;
			MessageBoxManager.Instance.ShowLoginDialog((s, e) => confirmed++);
			Engine.Frame();
			LoginDialogController dialog = Open<LoginDialogController>();
			foreach (char ch in "Hero")
			{
				GUI.SendOnGUI(Event.Key(KeyCode.None, ch));
			}
			Assert.True(Engine.RunUntil(() => dialog.acceptButton.IsVisible, 200));

			Click(dialog.acceptButton);
			Engine.Frame();
			Assert.Equal(1, confirmed);
			Assert.False(dialog);
			Assert.Equal("Hero", ProfileManager.Instance.Profile.Name);
			Assert.Empty(_errors);
		}
	}
}
