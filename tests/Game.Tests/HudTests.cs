using System.Linq;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class HudTests : EngineFixture
	{
		static GameObject Hud { get { return GameObject.Find("HUD"); } }

		static UIPanelManager Panels { get { return Hud.GetComponent<UIPanelManager>(); } }

		static Transform Widget(string name)
		{
			return Hud.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
		}

		static void Click(string widget)
		{
			Widget(widget).gameObject.SendMessage("OnClick");
		}

		static float Field(ModifierFieldTypes type)
		{
			return GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(type).modValue;
		}

		/// <summary>
		/// L1 loaded from the menu and started through the HUD's start panel.
		/// </summary>
		static LevelStatistic Start()
		{
			LevelStatistic level = LevelSessionTests.LoadL1();
			Settle();
			Assert.Equal("PANEL_Start", Panels.CurrentPanel.name);
			Click("StartButton");
			Assert.Equal(GameStates.Play, GameManager.Instance.currentGameState);
			Settle();
			Assert.Equal("PANEL_InPlay", Panels.CurrentPanel.name);
			return level;
		}

		/// <summary>
		/// Runs frames until the panel switch ends (the panels fade).
		/// </summary>
		static void Settle()
		{
			Engine.Frame();
			Assert.True(Engine.RunUntil(() => !Panels.Changing, 60), "the panels did not switch");
		}

		static void LoseAllLives()
		{
			var loss = new ModifierField { modType = ModifierFieldTypes.Lives, modValue = -Field(ModifierFieldTypes.Lives), isApplyToDefault = false };
			loss.valueType.type = ModifierValueTypes.isRealValue;
			GameManager.Instance.modifierComponent.ApplyModifier(new Modifier(new[] { loss }), true);
		}

		[Fact]
		public void ALostSessionShowsTheDefeatPanelWhoseReplayRestartsTheLevelAndContinueGoesBackToTheMenu()
		{
			LevelStatistic level = Start();
			LoseAllLives();
			Settle();
			Assert.Equal(GameStates.Lose, GameManager.Instance.currentGameState);
			Assert.Equal("PANEL_Defeat", Panels.CurrentPanel.name);
			Assert.NotEmpty(Widget("ToolTip").GetComponent<UILabel>().text);

			Click("ReplayButton");
			Assert.Equal(GameStates.Ready, GameManager.Instance.currentGameState);
			Assert.Equal(level.LevelSL.health, Field(ModifierFieldTypes.Lives));
			Hud.SendMessage("StartGameButtonHandler");
			Settle();
			Assert.Equal("PANEL_InPlay", Panels.CurrentPanel.name);

			LoseAllLives();
			Settle();
			Click("ContinueButton");
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MenuScene", 200), "the menu did not load");
		}

		[Fact]
		public void TheInfoPanelCountsTheGoldAndTheLivesACreepTakes()
		{
			LevelStatistic level = Start();
			Assert.True(Engine.RunUntil(() => Field(ModifierFieldTypes.Lives) < level.LevelSL.health, 2000), "no creep reached the finish");
			Engine.Frames(100);
			Assert.Equal(((int)Field(ModifierFieldTypes.Lives)).ToString(), Widget("LivesLabel").GetComponent<UILabel>().text);
			Assert.Equal(((int)Field(ModifierFieldTypes.Gold)).ToString(), Widget("PrimesLabel").GetComponent<UILabel>().text);
		}

		[Fact]
		public void TheCallWaveButtonCallsTheNextWaveForItsBonus()
		{
			Start();
			var button = Widget("CallWaveButton").GetComponent<UIButtonWithImageController>();
			Assert.True(Engine.RunUntil(() => button.isEnabled, 200), "the call-wave button was not enabled");
			float gold = Field(ModifierFieldTypes.Gold);
			Click("CallWaveButton");
			Assert.Equal(StageType.Battle, WavesManager.Instance.CurrentTimerStage.type);
			Assert.True(Field(ModifierFieldTypes.Gold) > gold);
			Assert.Equal((Field(ModifierFieldTypes.Gold) - gold).ToString(), Widget("CallWaveBonus").GetComponent<IconTextFieldController>().label.text);
		}

		[Fact]
		public void ThePauseButtonPausesTheSessionAndTheSpeedButtonDoublesTheTime()
		{
			Start();
			Click("SpeedButton");
			Assert.Equal(2f, Time.timeScale);
			Click("PauseButton");
			Assert.Equal(GameStates.Pause, GameManager.Instance.currentGameState);
			Assert.Equal(0f, Time.timeScale);
		}
	}
}
