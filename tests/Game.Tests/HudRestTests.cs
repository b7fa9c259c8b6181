/*
 * Three engine tests on the HUD's side screens. A Level01 session with three shoot towers is
 * played to a win, and its victory panel is checked. The log panel, as the logger's target, has
 * its OnGUI buttons driven by named clicks. The tutorial manager's triggers are checked within one
 * boot and across a reset. Each test first boots the shared engine through
 * LevelSessionTests.LoadL1 or StartTests.Boot.
 */
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.logger;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class HudRestTests : EngineFixture
	{
		/// <summary>
		/// Found by name on each read, so it answers whichever HUD the current scene holds.
		/// </summary>
		static UIPanelManager Panels { get { return GameObject.Find("HUD").GetComponent<UIPanelManager>(); } }

		[Fact]
		public void AWonLevelShowsTheVictoryPanelWithStarsFromLives()
		{
			LevelSessionTests.LoadL1();
			// First throws if the tower deck holds no shoot tower card, which fails the test
			// before any placing.
			Card tower = ProfileManager.Instance.Profile.GetCardsInDeck(CardCategories.Tower).First(c => c != null && c.Key == Cards.Shoot_tower);
			// Every placement must return an entity; the three towers on these tiles are what win
			// the level unaided.
			foreach (string tile in new[] { "t_1_0", "t_2_0", "t_3_0" })
			{
				Assert.NotNull(MapManager.Instance.PlaceTower(tower, GameObject.Find(tile).GetComponent<FieldTileEntity>()));
			}
			GameManager.Instance.SetState(GameStates.Start);
			// The waves start from the Start state and may run up to 3000 frames to a win.
			Assert.True(Engine.RunUntil(() => GameManager.Instance.currentGameState == GameStates.Win, 3000), "the level was not won");
			// The panels fade between each other, so the check waits until no switch is going on.
			Assert.True(Engine.RunUntil(() => !Panels.Changing && Panels.CurrentPanel.name == "PANEL_Victory", 60), "no victory panel");

			// All 20 lives left light the three stars (1, 10, 20) as the count runs up; the medal is the reward's stars.
			var end = (EndGamePanelController)Panels.CurrentPanel;
			// This wait's result is not asserted; the 60 frames after it let the count and the
			// stars finish, and the asserts below do the checking.
			Engine.RunUntil(() => end.healthLabel.text == "20", 600);
			Engine.Frames(60);
			Assert.Equal("20", end.healthLabel.text);
			Assert.Equal(new[] { "star", "star", "star" }, new[] { end.star1, end.star2, end.star3 }.Select(s => s.spriteName));
			Assert.Equal(3, LevelManager.Instance.CurrentLevelMedal);
			Assert.Equal("PANEL_Victory", Panels.CurrentPanel.name);
		}

		[Fact]
		public void TheLogPanelTakesTheLogOpensFromItsFpsButtonAndRunsTheTypedCommandThroughTheParser()
		{
			StartTests.Boot();
			LogPanel log = GameObject.Find("LogPanel").GetComponent<LogPanel>();
			Assert.Same(log, LoggerInstance.LogTarget);
			Assert.Contains("INFO: goto score", log.stringToLog); // the parser's help, on start

			// Each ClickNext names a button label, and the SendOnGUI pass after it runs the OnGUI
			// that meets it. Here the label is timeScale / deltaTime with one decimal.
			GUI.ClickNext(string.Format("{0:F1}", Time.timeScale / Time.deltaTime)); // closed: only the FPS button, with the frame rate
			GUI.SendOnGUI();
			// The FPS click opened the panel, so its Clear button is drawn on this pass.
			GUI.ClickNext("Clear");
			GUI.SendOnGUI();
			Assert.Equal(string.Empty, log.stringToLog);

			// The parser implements no command yet (its goto branch is empty): each is logged and refused.
			log.stringToEdit = "goto score";
			GUI.ClickNext("Run");
			GUI.SendOnGUI();
			Assert.Contains("INFO: run: goto score", log.stringToLog);
			Assert.Contains("WARNING: Command not supported", log.stringToLog);
		}

		[Fact]
		public void ATutorialBlockStartsOnceOnItsTriggerAndEachStepWaitsForItsOwn()
		{
			StartTests.Boot();
			TutorialManager tutorial = TutorialManager.Instance;
			Assert.False(tutorial.OnTrigger(TutorialTrigger.ChangePanel, "ShopPanel")); // another value
			// True means a block started; one frame later it shows its first step's rectangle, in
			// the order x, y, sizeX, sizeY.
			Assert.True(tutorial.OnTrigger(TutorialTrigger.ChangePanel, "TalentsPanel"));
			Engine.Frame();
			Assert.True(tutorial.isShown);
			Assert.Equal(new[] { 0f, 100f, 300f, 200f }, new[] { tutorial.x, tutorial.y, tutorial.sizeX, tutorial.sizeY });
			Assert.True(ProfileManager.Instance.Profile.IsComletedTutorial("TalentsTutorial")); // saved as done when it starts

			Assert.False(tutorial.OnTrigger(TutorialTrigger.PressButton, "BackButton")); // not this step's trigger
			Assert.True(tutorial.OnTrigger(TutorialTrigger.PressButton, "TalentsBuyButton"));
			Engine.Frame();
			// The second step moves the rectangle left.
			Assert.Equal(-400f, tutorial.x);
			Assert.True(tutorial.OnTrigger(TutorialTrigger.PressButton, "BackButton"));
			Engine.Frame();
			// The last step's trigger ends the block: hidden, with no current action.
			Assert.False(tutorial.isShown);
			Assert.Null(tutorial.CurrentAction);

			// After a reset and a new boot, the block's saved completion keeps its trigger from
			// starting it again.
			Engine.Reset();
			StartTests.Boot();
			Assert.False(TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "TalentsPanel"));
		}
	}
}
