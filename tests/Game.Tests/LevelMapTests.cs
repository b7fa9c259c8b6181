using System;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.statistics;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScreens2Tests;

namespace Game.Tests
{
	/// <summary>
	/// The menu's level map the start built: the level select panel with its level points and
	/// grind satellites, reached by the play menu's Play, over the secondary menu with the level
	/// info and the level-up notice.
	/// </summary>
	public class LevelMapTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		static LevelSelectPanelController Controller
		{
			get { return MainMenu.panels.Single(p => p.name == "LevelSelectPanel").GetComponent<LevelSelectPanelController>(); }
		}

		static LevelSelectMap Map { get { return Controller.map; } }

		internal static LevelInfoController Info
		{
			get { return SecondaryMenu.panels.Single(p => p.name == "LevelInfoPanel").GetComponent<LevelInfoPanelController>().levelInfo; }
		}

		static LevelPointControl Point(string key)
		{
			return Map.GetComponentsInChildren<LevelPointControl>().Single(p => p.levelKey == key);
		}

		/// <summary>
		/// From the booted play menu, clicks Play (the first play's comics seen before, the daily
		/// bonus taken: a first start's comes first over the map, see MenuScreens2Tests); the
		/// returned flag tells when the map has settled (its reveals and scrolls done).
		/// </summary>
		static Func<bool> ClickPlay()
		{
			Shown(MainMenu, "PlayMenuPanel");
			Profile.Set("FirstPlay", false);
			Profile.Daily = null;
			bool settled = false;
			Map.FinishedTween += (s, e) => settled = true;
			Click("PlayMenuPanel/PlayButton");
			return () => settled;
		}

		static void Settle(Func<bool> settled)
		{
			Assert.True(Engine.RunUntil(settled, 600), "the map did not settle");
			Engine.Frames(5);
		}

		/// <summary>From the booted menu, Play enters the map, which settles with no panel over it.</summary>
		internal static void Enter()
		{
			Func<bool> settled = ClickPlay();
			Shown(MainMenu, "LevelSelectPanel");
			Settle(settled);
		}

		/// <summary>The music clips playing.</summary>
		static string[] Music()
		{
			return UnityEngine.Object.FindObjectsOfType<BaseSoundMediator>().Where(m => m.AudioTypeValue == AudioType.MUSIC && m.Source.isPlaying).Select(m => m.Source.clip.name).ToArray();
		}

		static LevelStatistic Story(string key)
		{
			return Profile.GetLevelStatistic(key, GameModes.Normal);
		}

		/// <summary>
		/// Wins Level01 through the session's own action (which opens Boss01 and its three grinds); its won
		/// cards are taken, as its reward panel does.
		/// </summary>
		static void WinFirstLevel()
		{
			LevelStatistic first = Story("Level01");
			SessionState session = new SessionState(first, first.LevelSL.gold, first.LevelSL.health,
				Profile.GetCardsInDeck(CardCategories.Tower), Profile.GetCardsInDeck(CardCategories.Magic));
			session.Over(GameStates.Win, 50, 10, 0);
			Assert.Null(ProfileManager.Instance.SessionOver(session.CreateSessionAction()).Error);
			Profile.BufferCollection.Clear();
		}

		/// <summary>
		/// Enters the map after a win: the pending level-up comes first over it; its Continue goes
		/// back to the map, which then reveals and settles.
		/// </summary>
		static void EnterAfterWin(Action underLevelUp = null)
		{
			Func<bool> settled = ClickPlay();
			Shown(SecondaryMenu, "LevelUpPanel");
			underLevelUp?.Invoke();
			Click("LevelUpPanel/continueButton");
			Settle(settled);
		}

		internal static void AssertInfoOn(LevelStatistic level)
		{
			Shown(SecondaryMenu, "LevelInfoPanel");
			Assert.Same(level, Info.LevelStatistic);
		}

		[Fact]
		public void AFreshMapRevealsTheOpenFirstLevelHidesTheLockedOneShowsTheBadgesAndSavesTheLevelSeen()
		{
			Boot();
			Profile.Set("NewShop", true);
			Profile.Set("NewTalents", false);
			Profile.Set("NewCollection", false);

			Enter();
			LevelPointControl first = Point("Level01"), locked = Point("Boss01");
			Assert.True(first.button.isVisible);
			Assert.Equal("icon_crystal", first.button.background.spriteName);
			Assert.False(first.star1.enabled || first.star2.enabled || first.star3.enabled);
			Assert.False(locked.button.isVisible);
			// No grinds yet: the satellites stay hidden under the map.
			Assert.All(new[] { Map.normalRandom, Map.mediumRandom, Map.hardRandom }, r =>
			{
				Assert.False(r.button.isVisible);
				Assert.Equal("Map", r.transform.parent.name);
			});
			Assert.True(Controller.newShopIcon.enabled);
			Assert.False(Controller.newTalentIcon.enabled || Controller.newCollectionIcon.enabled);
			Assert.Equal(LevelStatistic.Statuses.Seen, Story("Level01").Status);
			Assert.Empty(Errors);

			Engine.Reset();
			StartTests.Boot();
			Assert.Equal(LevelStatistic.Statuses.Seen, Story("Level01").Status);
			Assert.Equal(LevelStatistic.Statuses.Locked, Story("Boss01").Status);
		}

		[Fact]
		public void ClickingTheOpenPointOpensTheLevelInfoOnItAndTheLockedPointDoesNothing()
		{
			OpenMap();

			Click("Map/Boss01/Boss01");
			Engine.Frames(5);
			Assert.Null(SecondaryMenu.CurrentPanel);
			Assert.False(SecondaryMenu.Changing);

			Click("Map/Level01/Level01");
			AssertInfoOn(Story("Level01"));
			Assert.Empty(Errors);
		}

		[Fact]
		public void AfterAWinTheMapShowsTheLevelUpFirstThenUpgradesTheWonLevelWithItsStarsAndRevealsTheNext()
		{
			Boot();
			WinFirstLevel();

			EnterAfterWin(() => Assert.False(Point("Boss01").button.isVisible));
			LevelPointControl won = Point("Level01"), next = Point("Boss01");
			Assert.Equal("icon_sword", won.button.background.spriteName);
			// Level01 was won with 2 stars.
			Assert.True(won.star1.enabled && won.star2.enabled);
			Assert.False(won.star3.enabled);
			Assert.True(next.button.isVisible);
			Assert.Equal("icon_boss", next.button.background.spriteName);
			Assert.Equal(LevelStatistic.Statuses.Cleared, Story("Level01").Status);
			Assert.Equal(LevelStatistic.Statuses.Seen, Story("Boss01").Status);
			// Level 1 of the talent table: the level-up set the talents badge.
			Assert.True(Controller.newTalentIcon.enabled);
			// The map moved the last level to the revealed one; the won point's click takes it back.
			Assert.Equal("Boss01", Profile.LastLevel);
			Click("Map/Level01/Level01");
			AssertInfoOn(Story("Level01"));
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheGrindsAppearBesideTheNextLevelOnlyOnceItIsRevealedAndOpenTheirInfo()
		{
			Boot();
			WinFirstLevel();
			RandomLevelController[] grinds = { Map.normalRandom, Map.mediumRandom, Map.hardRandom };

			EnterAfterWin(() => Assert.All(grinds, r => Assert.False(r.button.isVisible)));
			Assert.All(grinds, r =>
			{
				Assert.True(r.button.isVisible);
				// Each in the slot of its grind's index.
				Assert.Equal(r.LevelStat.LevelSL.index.ToString("00"), r.transform.parent.name);
				Assert.Equal("RandomContainer", r.transform.parent.parent.name);
				Assert.Equal("Boss01", NGUITools.FindInParents<LevelPointPlace>(r.gameObject).levelKey);
				Assert.Equal(LevelStatistic.Statuses.Seen, r.LevelStat.Status);
			});
			Assert.Equal(3, grinds.Select(r => r.transform.parent).Distinct().Count());

			UICamera.Click(Map.normalRandom.gameObject);
			AssertInfoOn(Profile.Grinds[GameModes.RandomEasy]);
			Assert.Equal(GameModes.RandomEasy, Profile.LastMode);
			Assert.Empty(Errors);
		}

		[Fact]
		public void BackOnTheMapTheMenuReopensOnAfterALevelGoesToThePlayMenuWhosePlayOpensTheMapAgain()
		{
			OpenMap();
			LoseLevel("Level01");
			Assert.True(Engine.RunUntil(() => UILoadScreen.Instance.IsHiden, 200));
			Engine.Frames(5);
			// The map plays the menu's map theme (LevelManager leaves the main theme to the play menu).
			Assert.Contains("LevelSelect_menu_music", Music());

			Click("LevelSelectPanel/BackButton");
			Shown(MainMenu, "PlayMenuPanel");
			Assert.Contains("Main_menu_music", Music());
			Assert.Equal("Main menu", Find("01_MainMenu/Title/Label").GetComponent<UILabel>().text);
			Click("PlayMenuPanel/PlayButton");
			Shown(MainMenu, "LevelSelectPanel");
			Assert.Empty(Errors);
		}

		[Fact]
		public void ALossAtTheBossBringsTheForgeHelpOverTheMapOnceWhichTheForgeButtonEnds()
		{
			Boot();
			WinFirstLevel();
			EnterAfterWin();
			LoseLevel("Boss01");
			// Shown once its mask has moved to the forge button and unlocked the UI.
			Assert.True(Engine.RunUntil(() => TutorialManager.Instance.isShown && !GUIUtils.IsLocked, 600), "the forge help did not show");
			Assert.True(Profile.IsComletedTutorial("ForgeHelp"));
			Assert.Equal(GameStates.None, LevelManager.Instance.LastSessionResult);

			Click("Buttons/ForgeButton");
			Shown(SecondaryMenu, "ForgePanel");
			Assert.True(Engine.RunUntil(() => !TutorialManager.Instance.isShown, 200), "the forge help stayed");
			Assert.Empty(Errors);
		}

		/// <summary>
		/// From the map, the level's point and its info's Play load it (after its intro comics); started, lost by the console's
		/// loselevel, the defeat panel's Continue goes back to the menu, which opens on the map.
		/// </summary>
		static void LoseLevel(string key)
		{
			Click("Map/" + key + "/" + key);
			Shown(SecondaryMenu, "LevelInfoPanel");
			Click("LevelInfoPanel/LevelInfo/play");
			if (Story(key).LevelSL.introComicsName != null)
			{
				// A first try's intro comics, whose Next at its end loads the level.
				Assert.True(Engine.RunUntil(() => Find("ComicsBook/EndPanel/NextButton") != null, 600), "the comics did not end");
				Click("ComicsBook/EndPanel/NextButton");
			}
			Assert.True(Engine.RunUntil(() => GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Ready, 500), "the level did not load");
			UIPanelManager hud = GameObject.Find("HUD").GetComponent<UIPanelManager>();
			Shown(hud, "PANEL_Start");
			Click("PANEL_Start/StartButton");
			Shown(hud, "PANEL_InPlay");
			HostConsole.Type(HostConsole.Create(), "loselevel");
			Shown(hud, "PANEL_Defeat");
			bool menu = false;
			LevelManager.Instance.MenuLoaded += (s, e) => menu = true;
			Click("PANEL_Defeat/ContinueButton");
			Assert.True(Engine.RunUntil(() => menu, 500), "the menu did not load");
			Shown(MainMenu, "LevelSelectPanel");
		}
	}
}
