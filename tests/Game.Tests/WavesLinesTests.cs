using System.Linq;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.level;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The in-play HUD's waves strips: the time line (waves by their planned stage time) and the
	/// queue (waves in their order, scrolled past the spawn line as they come).
	/// </summary>
	public class WavesLinesTests : EngineFixture
	{
		// The start's layout: the time line's 300-unit view at 5 units a second, the queue's
		// 315-unit view with the spawn line in its middle, 63-unit icons.
		const float TimeHalfView = 150f, QueueStart = 157.5f, Icon = 63f;

		static GameObject Hud { get { return GameObject.Find("HUD"); } }

		static UIPanelManager Panels { get { return Hud.GetComponent<UIPanelManager>(); } }

		static Transform Widget(string name)
		{
			return Hud.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
		}

		static WavesTimeLine TimeLine { get { return Widget("WavesTimeLine").GetComponent<WavesTimeLine>(); } }

		static WavesQueueLine Queue { get { return Widget("WavesQueueLine").GetComponent<WavesQueueLine>(); } }

		static float Mover(Component line)
		{
			return line.transform.FindChild("Mover").localPosition.x;
		}

		/// <summary>
		/// The strip's shown icons, from the first wave to the last (right to left).
		/// </summary>
		static WaveIconController[] Icons(Component line)
		{
			return line.transform.FindChild("Mover").GetComponentsInChildren<WaveIconController>(true)
				.Where(i => i.gameObject.activeSelf).OrderByDescending(i => i.transform.localPosition.x).ToArray();
		}

		static void Settle()
		{
			Engine.Frame();
			Assert.True(Engine.RunUntil(() => !Panels.Changing, 60), "the panels did not switch");
		}

		static void AddLives(float lives)
		{
			var field = new ModifierField { modType = ModifierFieldTypes.Lives, modValue = lives, isApplyToDefault = false };
			field.valueType.type = ModifierValueTypes.isRealValue;
			GameManager.Instance.modifierComponent.ApplyModifier(new Modifier(new[] { field }), true);
		}

		/// <summary>
		/// Level01 started from the HUD's start panel, its build stage ended by the call-wave button.
		/// </summary>
		static void StartBattle()
		{
			LevelSessionTests.LoadL1();
			Settle();
			Widget("StartButton").gameObject.SendMessage("OnClick");
			Settle();
			CallWave();
			Assert.Equal(StageType.Battle, WavesManager.Instance.CurrentTimerStage.type);
		}

		static void CallWave()
		{
			var button = Widget("CallWaveButton").GetComponent<UIButtonWithImageController>();
			Assert.True(Engine.RunUntil(() => button.isEnabled, 200), "the call-wave button was not enabled");
			button.gameObject.SendMessage("OnClick");
		}

		[Fact]
		public void TheStripsShowL1sWavesInOrderAndMoveAsTheWavesComeOrAreCalled()
		{
			StartBattle();
			AddLives(100);
			// Level01's battle: 5 small creeps a second 2 s in, 8 small ones every 0.8 s 10 s after the
			// last of those (16 s), 3 base creeps 10 s after theirs (31.6 s).
			Assert.Equal(new[] { "creep_small", "creep_small", "creep_base" }, Icons(TimeLine).Select(i => i.sprite.spriteName));
			Assert.Equal(new[] { -(2f * 5 + Icon / 2), -(16f * 5 + Icon / 2), -(31.6f * 5 + Icon / 2) }, Icons(TimeLine).Select(i => i.transform.localPosition.x), new FloatTolerance());
			Assert.Equal(TimeHalfView, Mover(TimeLine));
			Assert.Equal(new[] { "creep_small", "creep_small", "creep_base" }, Icons(Queue).Select(i => i.sprite.spriteName));
			Assert.Equal(new[] { -(QueueStart + Icon / 2), -(QueueStart + Icon * 1.5f), -(QueueStart + Icon * 2.5f) }, Icons(Queue).Select(i => i.transform.localPosition.x), new FloatTolerance());
			Assert.All(Icons(TimeLine).Concat(Icons(Queue)), i => Assert.True(i.IsVisible));
			Assert.True(Queue.spawnLine.enabled);
			Assert.False(Widget("HintLabel").GetComponent<UILabel>().enabled);
			Assert.Equal("0/3", Widget("WavesLabel").GetComponent<UILabel>().text);

			// The first wave comes as the time line brings it to the view's right edge: it blinks
			// there, off the strip, then leaves; the queue's blinks as the queue scrolls past it.
			WaveIconController first = Icons(TimeLine)[0], firstQueued = Icons(Queue)[0];
			Assert.True(Engine.RunUntil(() => WavesManager.Instance.CurrentWaveState != null, 100), "the first wave did not come");
			// The strip follows the stage time (as of this frame or the one before).
			Assert.InRange(Mover(TimeLine), TimeHalfView + (WavesManager.Instance.StageTime - Time.deltaTime) * 5 - 0.01f, TimeHalfView + WavesManager.Instance.StageTime * 5 + 0.01f);
			Assert.Same(TimeLine.transform, first.transform.parent);
			Assert.True(first.tweener.Playing);
			Assert.InRange(first.transform.localPosition.x, TimeHalfView - Icon / 2 - 1, TimeHalfView - Icon / 2 + 1);
			Assert.True(firstQueued.Spawn);
			Assert.True(firstQueued.tween.enabled);
			Assert.Equal("1/3", Widget("WavesLabel").GetComponent<UILabel>().text);
			Assert.True(Engine.RunUntil(() => !first.gameObject.activeSelf, 40), "the time line's blink did not end");
			Assert.Equal(2, Icons(TimeLine).Length);

			// Called early, the second wave blinks where the time line had it, and the queue
			// snaps to it and scrolls past it over its 6.4 s of spawning.
			var button = Widget("CallWaveButton").GetComponent<UIButtonWithImageController>();
			Assert.True(Engine.RunUntil(() => button.isEnabled, 200), "the call-wave button was not enabled");
			WaveIconController second = Icons(TimeLine)[0];
			Assert.True(Mover(Queue) < QueueStart + Icon, "the queue no longer scrolls past the first wave");
			float secondX = Mover(TimeLine) + second.transform.localPosition.x;
			CallWave();
			Assert.Equal(1, WavesManager.Instance.CurrentWaveState.waveIndex);
			Assert.Same(TimeLine.transform, second.transform.parent);
			Assert.Equal(secondX, second.transform.localPosition.x, 3);
			Assert.True(Icons(Queue)[1].tween.enabled);
			Assert.True(Engine.RunUntil(() => Mover(Queue) >= QueueStart + Icon - 0.01f, 6), "the queue did not snap to the called wave");
			Assert.True(Engine.RunUntil(() => Mover(Queue) == QueueStart + Icon * 2, 140), "the queue did not scroll past the called wave");
			Assert.All(Icons(Queue).Take(2), i => Assert.False(i.tween.enabled));
			Assert.Empty(Errors);
		}

		[Fact]
		public void AWavesIncludedOnesFollowItOnBothStripsAndItsLongestSpawnPutsOffTheNextWave()
		{
			LevelSessionTests.LoadL1();
			Settle();
			Widget("StartButton").gameObject.SendMessage("OnClick");
			// Level01's first wave with 4 base creeps every 2 s as well, with no icon of their own.
			LevelManager.Instance.CurrentLevel.LevelSL.waves.OrderedWaves[0].includedWaves = new[] { new Wave { enemyType = "n_base_creep", count = 4, spawnTimer = 2 } };
			CallWave();

			// The included creeps spawn for 6 s, longer than the wave's own 4 s: the next waves
			// are planned at 2 + 6 + 10 = 18 s and 18 + 5.6 + 10 = 33.6 s.
			Assert.Equal(new[] { 2f, 18f, 33.6f }, WavesManager.Instance.StageWaves.Select(w => w.playTimeWhenSpawn), new FloatTolerance());
			// On the time line the included icon overlaps the wave's by 10 units; it shows its
			// creep's default icon.
			Assert.Equal(new[] { "creep_small", "creep_base", "creep_small", "creep_base" }, Icons(TimeLine).Select(i => i.sprite.spriteName));
			Assert.Equal(new[] { -41.5f, -41.5f - (Icon - 10), -(18f * 5 + Icon / 2), -(33.6f * 5 + Icon / 2) }, Icons(TimeLine).Select(i => i.transform.localPosition.x), new FloatTolerance());
			// In the queue the wave's slot is two icons wide, which leaves the last wave out of
			// the view.
			Assert.Equal(new[] { "creep_small", "creep_base", "creep_small" }, Icons(Queue).Select(i => i.sprite.spriteName));
			Assert.Equal(new[] { -(QueueStart + Icon / 2), -(QueueStart + Icon * 1.5f), -(QueueStart + Icon * 2.5f) }, Icons(Queue).Select(i => i.transform.localPosition.x), new FloatTolerance());
			Assert.Empty(Errors);
		}

		/// <summary>
		/// Waves whose icons are named by their index, each spawning its one creep in half a second.
		/// </summary>
		static WaveState[] Waves(params float[] times)
		{
			return times.Select((time, i) => new WaveState(new Wave { icon = "w" + i, count = 1, spawnTimer = 0.5f }, null) { playTimeWhenSpawn = time }).ToArray();
		}

		[Fact]
		public void TheStripsShowOnlyTheWavesInTheirViewAndReuseTheIconsOfThoseThatLeftIt()
		{
			LevelSessionTests.LoadL1();
			Settle();
			Widget("StartButton").gameObject.SendMessage("OnClick");
			Settle();

			// The time line sees 60 s ahead: a wave 61 s off comes into it a second later, and the
			// one 2 s off leaves it as it reaches its right edge.
			float now = WavesManager.Instance.StageTime;
			TimeLine.WaveStates = Waves(now + 2, now + 61);
			Assert.Equal(new[] { "w0" }, Icons(TimeLine).Select(i => i.sprite.spriteName));
			Assert.True(Engine.RunUntil(() => Icons(TimeLine).Length == 2, 30), "the far wave did not come into the view");
			Assert.True(Engine.RunUntil(() => Icons(TimeLine).Select(i => i.sprite.spriteName).SequenceEqual(new[] { "w1" }), 30), "the near wave did not leave the view");

			// The queue sees its first three slots; scrolled past the fifth wave, it shows the
			// third to the eighth and the first's icon is back in use for a later wave.
			Queue.WaveStates = Waves(0, 0, 0, 0, 0, 0, 0, 0);
			Assert.Equal(new[] { "w0", "w1", "w2" }, Icons(Queue).Select(i => i.sprite.spriteName));
			WaveIconController first = Icons(Queue)[0];
			Queue.BlinkIcon(Queue.WaveStates[4]);
			Assert.True(Engine.RunUntil(() => Mover(Queue) == QueueStart + Icon * 5, 20), "the queue did not scroll past the fifth wave");
			Assert.Equal(new[] { "w2", "w3", "w4", "w5", "w6", "w7" }, Icons(Queue).Select(i => i.sprite.spriteName));
			Assert.Contains(first, Icons(Queue).Skip(1));
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheEndOfTheSessionHidesTheStripsAndStopsTheBlinkAndAReplayShowsTheHintAndTheWavesAnew()
		{
			StartBattle();
			Assert.True(Engine.RunUntil(() => WavesManager.Instance.CurrentWaveState != null, 100), "the first wave did not come");
			WaveIconController blinking = Icons(Queue)[0];
			Assert.True(blinking.tween.enabled);

			AddLives(-GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Lives).modValue);
			Assert.Equal(GameStates.Lose, GameManager.Instance.currentGameState);
			Assert.Equal(5, Icons(TimeLine).Length + Icons(Queue).Length);
			Assert.All(Icons(TimeLine).Concat(Icons(Queue)), i => Assert.False(i.IsVisible));
			Assert.False(Queue.spawnLine.enabled);
			Assert.False(blinking.tween.enabled);
			Assert.Equal(1f, blinking.sprite.alpha);
			Assert.False(Widget("HintLabel").GetComponent<UILabel>().enabled);
			Assert.Equal(string.Empty, Widget("WavesLabel").GetComponent<UILabel>().text);

			Settle();
			Widget("ReplayButton").gameObject.SendMessage("OnClick");
			Assert.True(Widget("HintLabel").GetComponent<UILabel>().enabled);
			Settle();
			Widget("StartButton").gameObject.SendMessage("OnClick");
			Settle();
			CallWave();
			Assert.Equal(new[] { -41.5f, -111.5f, -189.5f }, Icons(TimeLine).Select(i => i.transform.localPosition.x), new FloatTolerance());
			Assert.Equal(new[] { "creep_small", "creep_small", "creep_base" }, Icons(Queue).Select(i => i.sprite.spriteName));
			Assert.True(Icons(Queue).All(i => i.IsVisible && !i.Spawn));
			Assert.Equal(QueueStart, Mover(Queue));
		}

		class FloatTolerance : System.Collections.Generic.IEqualityComparer<float>
		{
			public bool Equals(float a, float b) { return Mathf.Abs(a - b) < 0.01f; }
			public int GetHashCode(float f) { return 0; }
		}
	}
}
