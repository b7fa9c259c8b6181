/*
 * Drives level one from its start and checks its notifications on screen. A timed talk appears
 * under the notifications root and holds back the first wave's banner until its dismiss button is
 * clicked. The banner then shows and leaves by itself, and the second wave brings a warning under
 * the warnings anchor. Shown finds a talk by its setting's locale key and Text reads a notice's
 * label, so every check goes through scene objects rather than manager state.
 */
using System.Linq;
using com.fenbenix.td.core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class NotificationTests : EngineFixture
	{
		/// <summary>
		/// The talk of that locale key on screen, or null.
		/// </summary>
		static TalkNotificationEntity Shown(string locKey)
		{
			// Talks with no setting are skipped so the key comparison never reads a null, and the
			// first match is returned.
			return Object.FindObjectsOfType<TalkNotificationEntity>().FirstOrDefault(t => t.setting != null && t.setting.locKey == locKey);
		}

		/// <summary>
		/// A notice's text: its placeholder's text label.
		/// </summary>
		static string Text(NotificationEntity notice)
		{
			// The true argument includes inactive children. First throws when no label is named
			// Text, so a malformed notice fails the test instead of yielding null.
			return notice.GetComponentsInChildren<UILabel>(true).First(l => l.name == "Text").text;
		}

		[Fact]
		public void TheMapsTimedTalkWaitsForItsOkThenTheFirstWaveBannerShowsAndTheSecondWaveBringsItsWarning()
		{
			LevelSessionTests.LoadL1();
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager waves = WavesManager.Instance;

			Assert.True(Engine.RunUntil(() => Shown("#L1_TALK_BUILD") != null, 400), "the timed talk did not appear");
			TalkNotificationEntity talk = Shown("#L1_TALK_BUILD");
			Assert.Equal("Place your towers beside the road before the creeps come.", Text(talk));
			Assert.Equal("Sergeant", talk.GetComponentsInChildren<UILabel>(true).First(l => l.name == "CharacterName").text);
			Assert.Same(GameObject.Find("UINotifications").transform, talk.transform.parent);

			// The first wave's banner queues behind the modal talk and shows once the talk's OK is pressed.
			waves.CallNextWave();
			Assert.True(Engine.RunUntil(() => waves.CurrentWaveState != null, 200), "the first wave did not start");
			Assert.Null(Shown("#NOTIFY_FIRST_WAVE"));
			// OnClick is sent straight to the button's object, so the OK runs without any pointer
			// input.
			talk.GetComponentsInChildren<Transform>(true).First(t => t.name == "DismissButton").gameObject.SendMessage("OnClick");
			Assert.False(talk.gameObject.activeSelf);
			TalkNotificationEntity banner = Shown("#NOTIFY_FIRST_WAVE");
			Assert.NotNull(banner);
			Assert.Equal("The first wave is coming!", Text(banner));
			Assert.True(Engine.RunUntil(() => !banner.gameObject.activeSelf, 400), "the banner did not leave after its time");

			waves.CallNextWave();
			Assert.True(Engine.RunUntil(() => Shown("#L1_TALK_WAVE2") != null, 200), "the second wave's warning did not appear");
			Assert.Same(GameObject.Find("WarningsAnchor").transform, Shown("#L1_TALK_WAVE2").transform.parent);
			Assert.Equal("More creeps are coming!", Text(Shown("#L1_TALK_WAVE2")));
		}
	}
}
