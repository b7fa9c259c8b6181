using System;
using System.Linq;
using com.fenbenix.td.core;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScreens2Tests;

namespace Game.Tests
{
	/// <summary>
	/// The play menu that the start builds, clicked as the player clicks it.
	/// </summary>
	public class PlayMenuTests : EngineFixture, IDisposable
	{
		public PlayMenuTests()
		{
			// A static kept by the game across scenes; a fresh engine starts with no dialog shown.
			SettingsMessageBoxController.IsShowed = false;
		}

		void IDisposable.Dispose()
		{
			Application.CancelQuit();
			Dispose();
		}

		static T Open<T>() where T : Component
		{
			return MessageBoxManager.Instance.GetComponentsInChildren<T>().SingleOrDefault(b => b.gameObject.activeInHierarchy);
		}

		/// <summary>
		/// A player with no name meets the login dialog as the play menu shows, and keeps the name
		/// typed there; Options opens the settings; Exit asks, with a red Exit button: Cancel stays,
		/// Exit quits.
		/// </summary>
		[Fact]
		public void ANamelessPlayerIsAskedForANameThenOptionsOpensTheSettingsAndExitAsksBeforeQuitting()
		{
			Boot();
			Assert.Null(ProfileManager.Instance.SetPlayerName(string.Empty).Error);
			Engine.Reset();
			Boot();
			Shown(MainMenu, "PlayMenuPanel");
			Assert.True(Engine.RunUntil(() => Open<LoginDialogController>() != null, 50), "no login dialog");
			Engine.Frame();
			LoginDialogController login = Open<LoginDialogController>();
			foreach (char ch in "Hero")
			{
				GUI.SendOnGUI(Event.Key(KeyCode.None, ch));
			}
			Assert.True(Engine.RunUntil(() => login.acceptButton.IsVisible, 200));
			UICamera.Click(login.acceptButton.gameObject);
			Engine.Frames(2);
			Assert.Equal("Hero", ProfileManager.Instance.Profile.Name);
			Assert.Null(Open<LoginDialogController>());

			Click("PlayMenuPanel/OptionsButton");
			Engine.Frame();
			SettingsMessageBoxController settings = Open<SettingsMessageBoxController>();
			Assert.True(settings != null && SettingsMessageBoxController.IsShowed);
			UICamera.Click(settings.transform.FindChild("CloseBtn").gameObject);
			Engine.Frame();
			Assert.False(SettingsMessageBoxController.IsShowed);

			Click("PlayMenuPanel/ExitButton");
			Engine.Frame();
			MessageBoxController box = OpenBox();
			Assert.Equal(Localization.instance.Get("#EXIT_MESSAGE"), box.messageLabel.text);
			Assert.Equal(MessageBoxManager.Instance.redButtonColor, box.buttonRight.background.color);
			UICamera.Click(box.buttonLeft.gameObject);
			Engine.Frame();
			Assert.False(Application.quitRequested);
			Click("PlayMenuPanel/ExitButton");
			Engine.Frame();
			UICamera.Click(OpenBox().buttonRight.gameObject);
			Assert.True(Application.quitRequested);
			Assert.Empty(Errors);
		}

		[Fact]
		public void DraggingTheOptionsMusicSliderSetsTheMusicVolumeWhichTheNextStartReads()
		{
			Boot();
			Shown(MainMenu, "PlayMenuPanel");
			Click("PlayMenuPanel/OptionsButton");
			Engine.Frame();
			SettingsMessageBoxController settings = Open<SettingsMessageBoxController>();
			UISlider music = settings.transform.FindChild("SliderMusic").GetComponent<UISlider>();
			Assert.Equal(0.7f, music.sliderValue);

			UICamera.Drag(music.thumb.gameObject, new Vector2(-60f, 0f), null); // along the 200 long slider
			Assert.Equal(0.4f, AudioManager.Instance.MusicVolume, 3);
			UICamera.Click(settings.transform.FindChild("CloseBtn").gameObject);
			Engine.Reset();
			Boot();
			Assert.Equal(0.4f, AudioManager.Instance.MusicVolume, 3);
			Assert.Empty(Errors);
		}
	}
}
