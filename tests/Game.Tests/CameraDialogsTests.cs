/*
 * Tests Level01's talk notifications and the camera: the camera hint that focuses on the finish,
 * the cutscene's camera animation, and the magic talk that a spell cast brings. Play loads the
 * level, places three Shoot towers from the deck, starts the game and dismisses the timed build
 * talk. FirstWaveKilled then calls a wave and waits for its cutscene. Talk finds an active talk by
 * its localization key, and Ok dismisses one only after its show tween has ended. Each test first
 * records the camera's rest position and then checks that the camera returns to it exactly.
 */
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.logic;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class CameraDialogsTests : EngineFixture
	{
		static TalkNotificationEntity Talk(string locKey)
		{
			// Returns null when no active talk has the key, which the tests use to check that a
			// talk is not shown.
			return Object.FindObjectsOfType<TalkNotificationEntity>().FirstOrDefault(n => n.gameObject.activeSelf && n.setting != null && n.setting.locKey == locKey);
		}

		/// <summary>
		/// Presses the talk's OK once its show has ended.
		/// </summary>
		static void Ok(NotificationEntity talk)
		{
			Assert.True(Engine.RunUntil(() => talk.tweenCompleted, 10), "the talk's show did not end");
			// Passing true includes inactive children, and First throws if the talk has no
			// DismissButton. The click is sent as the OnClick message the button would receive.
			talk.GetComponentsInChildren<Transform>(true).First(t => t.name == "DismissButton").gameObject.SendMessage("OnClick");
		}

		/// <summary>
		/// Level01 with three Shoot towers by the road (they kill the waves), started, its timed talk closed.
		/// </summary>
		static void Play()
		{
			LevelSessionTests.LoadL1();
			// The Card is taken from the profile's tower deck, and First throws if the deck holds
			// no Shoot tower.
			Card shoot = ProfileManager.Instance.Profile.GetCardsInDeck(CardCategories.Tower).First(c => c != null && c.Key == Cards.Shoot_tower);
			foreach (string tile in new[] { "t_1_0", "t_2_0", "t_3_0" })
			{
				MapManager.Instance.PlaceTower(shoot, GameObject.Find(tile).GetComponent<FieldTileEntity>());
			}
			GameManager.Instance.SetState(GameStates.Start);
			Assert.True(Engine.RunUntil(() => Talk("#L1_TALK_BUILD") != null, 400), "the timed talk did not appear");
			Ok(Talk("#L1_TALK_BUILD"));
		}

		/// <summary>
		/// Calls the first wave and runs until its towers have killed it and its cutscene began.
		/// </summary>
		static void FirstWaveKilled()
		{
			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => NotificationManager.Instance.IsCutscene, 600), "the first wave's end brought no cutscene");
		}

		[Fact]
		public void TheSecondWavesEndFocusesTheCameraOnTheFinishAndItsHintEndsWhenTheCameraComesBack()
		{
			Play();
			FirstWaveKilled();
			// The home position is taken only after the first cutscene ends, so it is the camera's
			// resting place rather than a point on the cutscene's path.
			Assert.True(Engine.RunUntil(() => !NotificationManager.Instance.IsCutscene, 200), "the cutscene did not end");
			CameraManager camera = CameraManager.Instance;
			Vector3 home = camera.transform.position;

			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => Talk("#L1_TALK_FINISH") != null, 800), "the second wave's end brought no talk");
			TalkNotificationEntity talk = Talk("#L1_TALK_FINISH");
			// Assert.Single requires the finish talk to carry exactly one dependent hint, and
			// IsType then casts it to the camera hint.
			CameraHintNotificationEntity hint = Assert.IsType<CameraHintNotificationEntity>(Assert.Single(talk.dependentHints));
			Assert.True(Engine.RunUntil(() => camera.Focused, 40), "the camera did not focus");
			Vector3 finish = GameObject.Find("t_5_1").transform.position;
			// Focused, the camera sits focusDistance back along its own forward axis from the
			// finish tile t_5_1, with its rotation unchanged.
			Assert.Equal(finish - camera.transform.rotation * Vector3.forward * camera.focusDistance, camera.transform.position);
			// While the camera is focused, the hint is still running and the last talk waits.
			Assert.False(hint.tweenCompleted);
			Assert.Null(Talk("#L1_TALK_LAST"));

			Assert.True(Engine.RunUntil(() => !camera.Focused, 100), "the camera did not come back");
			Assert.Equal(home, camera.transform.position);
			// The camera came back by itself, and the hint's tween ends with that return. The next
			// talk still needs OK to be pressed.
			Assert.True(hint.tweenCompleted);
			Ok(talk);
			Assert.NotNull(Talk("#L1_TALK_LAST"));
			Assert.Empty(Errors);
		}

		[Fact]
		public void OkPressedWhileTheCameraIsOnTheFinishSendsItBackAndShowsTheNextTalk()
		{
			Play();
			FirstWaveKilled();
			Assert.True(Engine.RunUntil(() => !NotificationManager.Instance.IsCutscene, 200), "the cutscene did not end");
			CameraManager camera = CameraManager.Instance;
			Vector3 home = camera.transform.position;
			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => camera.Focused, 800), "the second wave's end did not focus the camera");

			// The hint goes with its talk: it unfocuses the camera, which flies back at once.
			Ok(Talk("#L1_TALK_FINISH"));
			Assert.NotNull(Talk("#L1_TALK_LAST"));
			// A 20-frame limit is under the 40-frame hold, so the return can only have come from
			// OK.
			Assert.True(Engine.RunUntil(() => !camera.Focused, 20), "the camera did not come back"); // on its own it would hold 40 frames first
			Assert.Equal(home, camera.transform.position);
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheFirstWavesCutscenePlaysItsCameraAnimationAndItsEndPutsTheCameraBack()
		{
			Play();
			CameraManager camera = CameraManager.Instance;
			Vector3 home = camera.transform.position;
			Quaternion turn = camera.transform.rotation;
			Animation animation = camera.GetComponent<Animation>();
			// Before the first wave's end, no clip plays.
			Assert.False(animation.isPlaying);

			FirstWaveKilled();
			Assert.Equal("L1_Gate", NotificationManager.Instance.CurrentCutsceneSL.cameraAnimation);
			Assert.True(animation.IsPlaying("L1_Gate"));
			// The clip (absent art) would fly the camera about.
			camera.transform.position += new Vector3(100, 50, 0);
			camera.transform.rotation = Quaternion.identity;

			// The end of the cutscene must restore the position and rotation saved before it,
			// undoing any move made during it.
			Assert.True(Engine.RunUntil(() => !NotificationManager.Instance.IsCutscene, 200), "the cutscene did not end");
			Assert.False(animation.isPlaying);
			Assert.Equal(home, camera.transform.position);
			Assert.Equal(turn, camera.transform.rotation);
			Assert.Empty(Errors);
		}

		[Fact]
		public void ASpellCastAtACreepFromTheDeckBarBringsTheMagicTalk()
		{
			LevelSessionTests.LoadL1();
			GameManager.Instance.SetState(GameStates.Start);
			// SelectMany flattens every deck bar's buttons to find the AOE_magic card's button.
			SessionDeckCardUIButton spell = GameObject.Find("DeckPanel").GetComponent<DeckPanelController>().DeckList.SelectMany(b => b.DeckCards).First(c => c.cardItem.Key == Cards.AOE_magic);
			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => WavesManager.Instance.EnemyPool.BusyObjects.Any(c => c.isActive && c.isAlive), 400), "no creep came");
			BaseEnemyEntity creep = WavesManager.Instance.EnemyPool.BusyObjects.First(c => c.isActive && c.isAlive);

			UICamera.Click(spell.gameObject);
			// Selecting the spell alone brings no talk. The talk comes with the cast on the creep,
			// which also moves the play state to ApplyMagic.
			Assert.Null(Talk("#L1_TALK_MAGIC"));
			UICamera.Click(creep.gameObject);
			Assert.Equal(GamePlayStates.ApplyMagic, GameManager.Instance.currentPlayState);
			Assert.NotNull(Talk("#L1_TALK_MAGIC"));
			Assert.Empty(Errors);
		}
	}
}
