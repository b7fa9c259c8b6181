/*
 * Tests of the Level01 HUD. Start loads the level, optionally after some action in the menu, then
 * goes through the start panel into play. After that the tests click HUD widgets by name and check
 * the GameManager state, the current modifier's lives and gold, and which panel is shown. Settle
 * waits out the panel fades, and LoseAllLives ends the session through a modifier. WalkingCreep
 * calls the first wave and returns a live creep, and Walks checks whether that creep moves. Start
 * must run first, since every helper reads the level's singletons and HUD.
 */
using System.Linq;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.map;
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
			// Inactive children are included so widgets on hidden panels are found; the first
			// match in hierarchy order wins, and First throws when none has the name.
			return Hud.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
		}

		static void Click(string widget)
		{
			// SendMessage calls OnClick on the object's components directly, without UICamera;
			// with the default options Unity logs an error if no component has it.
			Widget(widget).gameObject.SendMessage("OnClick");
		}

		static float Field(ModifierFieldTypes type)
		{
			// The current modifier holds the running values, so the Lives field is the lives left
			// now.
			return GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(type).modValue;
		}

		/// <summary>
		/// Level01 loaded from the menu (after what the player did before, if anything) and started
		/// through the HUD's start panel.
		/// </summary>
		static LevelStatistic Start(System.Action before = null)
		{
			LevelStatistic level = LevelSessionTests.LoadL1(before);
			Settle();
			Assert.Equal("PANEL_Start", Panels.CurrentPanel.name);
			Click("StartButton");
			// The click sets Play at once, before the panel fade that the next Settle waits for.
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
			// The first frame starts a pending switch; the wait allows up to 60 frames.
			Assert.True(Engine.RunUntil(() => !Panels.Changing, 60), "the panels did not switch");
		}

		static void LoseAllLives()
		{
			// The field carries minus the current lives, e.g. -20 when 20 remain, so applying it
			// brings lives to zero and the session to Lose.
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
			// Replay restores the lives to the level's starting health at once, before the start
			// panel shows.
			Assert.Equal(level.LevelSL.health, Field(ModifierFieldTypes.Lives));
			Settle();
			Assert.Equal("PANEL_Start", Panels.CurrentPanel.name);
			Click("StartButton");
			Settle();
			Assert.Equal("PANEL_InPlay", Panels.CurrentPanel.name);

			LoseAllLives();
			Settle();
			Click("ContinueButton");
			// The menu scene loads over frames, so the check waits for its name.
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MenuScene", 200), "the menu did not load");
		}

		[Fact]
		public void TheInfoPanelCountsTheGoldAndTheLivesACreepTakes()
		{
			LevelStatistic level = Start();
			// A creep that reaches the finish costs lives; up to 2000 frames are allowed for the
			// first to arrive.
			Assert.True(Engine.RunUntil(() => Field(ModifierFieldTypes.Lives) < level.LevelSL.health, 2000), "no creep reached the finish");
			// The labels may lag the field, so 100 frames pass before their integer text is
			// compared.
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
			// The click moves the timer straight to the Battle stage.
			Assert.Equal(StageType.Battle, WavesManager.Instance.CurrentTimerStage.type);
			Assert.True(Field(ModifierFieldTypes.Gold) > gold);
			// The bonus label shows the gold gained, e.g. 15 gold shows "15".
			Assert.Equal((Field(ModifierFieldTypes.Gold) - gold).ToString(), Widget("CallWaveBonus").GetComponent<IconTextFieldController>().label.text);
		}

		/// <summary>
		/// The first wave called by its button, run until its first creep walks.
		/// </summary>
		static BaseEnemyEntity WalkingCreep()
		{
			var button = Widget("CallWaveButton").GetComponent<UIButtonWithImageController>();
			Assert.True(Engine.RunUntil(() => button.isEnabled, 200), "the call-wave button was not enabled");
			Click("CallWaveButton");
			// Pooled creeps stay busy when inactive or dead, so only active, alive ones count.
			Assert.True(Engine.RunUntil(() => WavesManager.Instance.EnemyPool.BusyObjects.Any(c => c.isActive && c.isAlive), 100), "no creep came");
			return WavesManager.Instance.EnemyPool.BusyObjects.First(c => c.isActive && c.isAlive);
		}

		/// <summary>
		/// Whether the creep walks on over a few frames.
		/// </summary>
		static bool Walks(BaseEnemyEntity creep)
		{
			// False when the creep is paused or dead, since its position stays the same across the
			// five frames.
			Vector3 at = creep.transform.position;
			Engine.Frames(5);
			return creep.transform.position != at;
		}

		[Fact]
		public void ThePauseButtonPausesTheSessionAndUnpausesItAndTheSpeedButtonDoublesTheTime()
		{
			Start();
			BaseEnemyEntity creep = WalkingCreep();
			Click("SpeedButton");
			// The speed button doubles time before the pause, so the unpause is checked to keep
			// the 2x scale.
			Assert.Equal(2f, Time.timeScale);
			Click("PauseButton");
			Assert.Equal(GameStates.Pause, GameManager.Instance.currentGameState);
			Assert.False(Walks(creep));

			// The button takes clicks again after its half-second delay.
			var pause = Widget("PauseButton").GetComponent<UIImageCheckbox>();
			// The button is off right after its click; up to 40 frames are allowed for it to turn
			// back on.
			Assert.True(Engine.RunUntil(() => pause.isEnabled, 40), "the pause button stayed off");
			// Still paused after that wait, so time passing alone does not resume play.
			Assert.False(Walks(creep));
			Click("PauseButton");
			Assert.Equal(GameStates.Play, GameManager.Instance.currentGameState);
			Assert.Equal(2f, Time.timeScale);
			Assert.True(Walks(creep));
			Assert.Empty(Errors);
		}

		static SettingsMessageBoxController SettingsBox
		{
			// Null once the box is gone, which is how the tests see it close.
			get { return MessageBoxManager.Instance.GetComponentInChildren<SettingsMessageBoxController>(); }
		}

		static void ClickInBox(Component box, string button)
		{
			// Reaches the button as a child of the box by name; UICamera.Click delivers it as the
			// player's click would.
			UICamera.Click(box.transform.Find(button).gameObject);
		}

		[Fact]
		public void TheSettingsButtonOpensTheSettingsThatPauseThePlayAndTheirContinueClosesThemAndPlayGoesOn()
		{
			Start();
			BaseEnemyEntity creep = WalkingCreep();
			Click("SettingsButton");
			Assert.NotNull(SettingsBox);
			Assert.Equal(GameStates.Pause, GameManager.Instance.currentGameState);
			Assert.False(Walks(creep));
			Assert.False(Widget("SettingsButton").GetComponent<InputController>().enabled); // its key opens no second box

			ClickInBox(SettingsBox, "ContinueButton");
			Engine.Frame();
			Assert.Null(SettingsBox);
			Assert.Equal(GameStates.Play, GameManager.Instance.currentGameState);
			Assert.True(Walks(creep));
			// Closing the box also clears the settings checkbox, so the next click opens it again
			// rather than closing it.
			Assert.False(Widget("SettingsButton").GetComponent<UIImageCheckbox>().isChecked);
			Assert.True(Widget("SettingsButton").GetComponent<InputController>().enabled);

			// It opens again, and its close button closes it too.
			Click("SettingsButton");
			Assert.NotNull(SettingsBox);
			ClickInBox(SettingsBox, "CloseBtn");
			Engine.Frame();
			Assert.Null(SettingsBox);
			Assert.Equal(GameStates.Play, GameManager.Instance.currentGameState);
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheSettingsExitAsksAndToMenuGoesBackToTheMenu()
		{
			Start();
			Click("SettingsButton");
			ClickInBox(SettingsBox, "ExitButton");
			// The exit asks first; its right button is the one that leaves to the menu.
			MessageBoxController ask = MenuScreens2Tests.OpenBox();
			Assert.Equal(Localization.instance.Get("#EXIT_MENU_BTN"), ask.buttonRight.label.text);
			UICamera.Click(ask.buttonRight.gameObject);
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MenuScene", 200), "the menu did not load");
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheSettingsRestartAsksAndTheLevelStartsAgainFromItsStartPanel()
		{
			LevelStatistic level = Start();
			WalkingCreep();
			Click("SettingsButton");
			ClickInBox(SettingsBox, "RestartButton");
			UICamera.Click(MenuScreens2Tests.OpenBox().buttonRight.gameObject);
			// Restart returns to Ready with no active creep left in the pool.
			Assert.Equal(GameStates.Ready, GameManager.Instance.currentGameState);
			Assert.Empty(WavesManager.Instance.EnemyPool.BusyObjects.Where(c => c.isActive));
			Settle();
			Assert.Equal("PANEL_Start", Panels.CurrentPanel.name);
			Click("StartButton");
			Settle();
			Assert.Equal("PANEL_InPlay", Panels.CurrentPanel.name);
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheConsolesRestartInPlayShowsTheStartPanelAndALaterLossItsDefeatPanel()
		{
			Start();
			// The console's restart takes the same path as the settings restart, and a later loss
			// still reaches the defeat panel.
			ConsoleManager console = HostConsole.Create();
			HostConsole.Type(console, "restart");
			Assert.Equal(GameStates.Ready, GameManager.Instance.currentGameState);
			Settle();
			Assert.Equal("PANEL_Start", Panels.CurrentPanel.name);
			Click("StartButton");
			Settle();
			Assert.Equal("PANEL_InPlay", Panels.CurrentPanel.name);
			LoseAllLives();
			Settle();
			Assert.Equal("PANEL_Defeat", Panels.CurrentPanel.name);
		}

		[Fact]
		public void AChosenEnchantStaysChosenThroughAClickOnAFreeTileAndThenEnchantsTheTowerClicked()
		{
			Start();
			SessionDeckCardUIButton tower = DeckBarTests.Bar(CardCategories.Tower).DeckCards.First(c => c.cardItem.Key == Cards.Shoot_tower);
			SessionDeckCardUIButton enchant = DeckBarTests.Bar(CardCategories.Magic).DeckCards.First(c => c.cardItem.Key == Cards.Damage_enchant);
			// The bar takes no clicks right after play starts; up to 40 frames are allowed.
			Assert.True(Engine.RunUntil(() => DeckBarTests.Bar(CardCategories.Magic).Interactive, 40), "the bar took no input");
			UICamera.Click(tower.gameObject);
			UICamera.Click(GameObject.Find("t_2_0"));
			// The first tower built on t_2_0 is kept to check the enchant on it later.
			BaseTowerEntity built = (BaseTowerEntity)GameObject.Find("t_2_0").GetComponent<MapWaypointEntity>().occupiedBy;

			UICamera.Click(enchant.gameObject);
			// A free tile does not use up the enchant: the play state and the card's selection
			// stay.
			UICamera.Click(GameObject.Find("t_3_0"));
			Assert.Equal(GamePlayStates.ApplyingEnchant, GameManager.Instance.currentPlayState);
			Assert.Equal(StateEnum.Selected, enchant.currentState);
			UICamera.Click(GameObject.Find("t_2_0"));
			Assert.NotNull(built.shooter.appliedEnchant);
			// The enchanting click does not open the upgrade menu on the tower.
			Assert.Null(Widget("TowerUpgradePanel").GetComponent<SessionTowerMenuUIPanelController>().alteringTower);
			Assert.Empty(Errors);
		}

		/// <summary>
		/// The talent bought through the profile's BuyTalent, as the talents screen buys it.
		/// </summary>
		static void Buy(string talent)
		{
			// Talents are keyed by string id; the purchase is polled for up to 10 frames.
			com.fenbenix.td.transaction.ITransaction transaction = ProfileManager.Instance.BuyTalent(ProfileManager.Instance.Profile.Talents[talent]);
			Assert.True(Engine.RunUntil(() => transaction.IsDone, 10), "the purchase did not end");
			Assert.Null(transaction.Error);
		}

		[Fact]
		public void ABoughtStartGoldTalentRaisesTheLevelsStartGold()
		{
			LevelStatistic level = Start(() => Buy("1")); // IncreaseLevelStartMoney: 20 gold
			// For example, a level starting with 100 gold starts here with 120.
			Assert.Equal(level.LevelSL.gold + 20, Field(ModifierFieldTypes.Gold));
			Engine.Frames(60);
			Assert.Equal((level.LevelSL.gold + 20).ToString(), Widget("PrimesLabel").GetComponent<UILabel>().text);
		}

		[Fact]
		public void ABoughtKillGoldTalentRaisesTheGoldOfEachKill()
		{
			Start(() => Buy("4")); // IncreaseKillBonusMoney: 50 % of the kill's gold
			BaseEnemyEntity creep = WalkingCreep();
			float gold = Field(ModifierFieldTypes.Gold);
			// A hit of -100 kills the small creep, so its kill gold is the only change measured.
			CreepAbilitiesTests.Hit(creep, -100);
			Assert.False(creep.isAlive);
			Assert.Equal(gold + 2 + 1, Field(ModifierFieldTypes.Gold)); // a small creep's 2, and half of it
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheFirstPlayShowsTheSessionHintsWhichPauseUntilAKeyAndShowOnlyOnce()
		{
			// A new player: the hints not seen yet.
			Start(() => ProfileManager.Instance.Profile.SetComleteTutorial("IsSessionHintShowed", false));
			// One frame lets the hints appear; they pause play and mark themselves seen at once.
			Engine.Frame();
			Assert.Equal(GameStates.Pause, GameManager.Instance.currentGameState);
			Assert.NotNull(GameObject.Find("GUICamera").GetComponentInChildren<SessionHintPanelController>());
			Assert.True(ProfileManager.Instance.Profile.IsComletedTutorial("IsSessionHintShowed"));

			// The key is pressed on one frame and released on the next, and the hints close.
			Input.Simulate(KeyCode.Space, true);
			Engine.Frame();
			Input.Simulate(KeyCode.Space, false);
			Engine.Frame();
			Assert.Null(GameObject.Find("GUICamera").GetComponentInChildren<SessionHintPanelController>());
			Assert.Equal(GameStates.Play, GameManager.Instance.currentGameState);

			// After the replay the flag is already set, so the new start goes straight into play.
			LoseAllLives();
			Settle();
			Click("ReplayButton");
			Settle();
			Click("StartButton");
			Engine.Frame();
			Assert.Equal(GameStates.Play, GameManager.Instance.currentGameState);
			Assert.Null(GameObject.Find("GUICamera").GetComponentInChildren<SessionHintPanelController>());
			Assert.Empty(Errors);
		}

		[Fact]
		public void AClickOnTheFirstPlaysSessionHintsClosesThemAndResumesPlay()
		{
			Start(() => ProfileManager.Instance.Profile.SetComleteTutorial("IsSessionHintShowed", false));
			Engine.Frame();
			GameObject hints = GameObject.Find("GUICamera").GetComponentInChildren<SessionHintPanelController>().gameObject;
			Assert.Equal(GameStates.Pause, GameManager.Instance.currentGameState);

			UICamera.Click(hints);
			Engine.Frame();
			// A destroyed GameObject compares as false through Unity's bool conversion.
			Assert.False(hints);
			Assert.Equal(GameStates.Play, GameManager.Instance.currentGameState);
			Assert.Empty(Errors);
		}

		[Fact]
		public void DraggingTheSettingsMusicSlidersThumbSetsAndKeepsTheMusicVolume()
		{
			Start();
			Click("SettingsButton");
			Engine.Frame();
			UISlider music = SettingsBox.transform.Find("SliderMusic").GetComponent<UISlider>();
			// The box shows the stored music volume, 0.7 here.
			Assert.Equal(0.7f, music.sliderValue);

			// Moving -60 along 200 takes 0.3 off: 0.7 - 60 / 200 = 0.4, checked to three decimals.
			UICamera.Drag(music.thumb.gameObject, new Vector2(-60f, 0f), null); // along the 200 long slider
			Assert.Equal(0.4f, AudioManager.Instance.MusicVolume, 3);
			// The new volume is also stored under musicVolume, so it outlasts the box.
			Assert.Equal(0.4f, PlayerPrefs.GetFloat("musicVolume"), 3);
			ClickInBox(SettingsBox, "ContinueButton");
			Assert.Empty(Errors);
		}
	}
}
