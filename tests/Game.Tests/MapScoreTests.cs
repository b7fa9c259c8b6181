using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.statistics;
using com.fenbenix.td.transaction;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScreens2Tests;

namespace Game.Tests
{
	/// <summary>
	/// The leaderboard's map tab: the per-level board MapScoreController fills from the profile's
	/// level statistics and its friends' ones, reached by the level info's score button on the
	/// leaderboard that the start builds, and the tab strip (ScoreMenuController) that switches the leaderboard's pages.
	/// </summary>
	public class MapScoreTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		/// <summary>The parts of the start's leaderboard that the tests reach.</summary>
		class Screens
		{
			public ScoreController score;
			public MapScoreController map;
			public ScoreMenuController tabs;
			public GameObject friendsPage, worldPage, mapPage;

			/// <summary>The map board's rows: (place, name, score, crown, background).</summary>
			public (string place, string name, string score, string crown, string bg)[] Rows
			{
				get
				{
					return map.NormalGridPanel.GetComponentsInChildren<UIPanel>(true).Select(r => (
						r.transform.FindChild("PlaceLabel").GetComponent<UILabel>().text,
						r.transform.FindChild("NameLabel").GetComponent<UILabel>().text,
						r.transform.FindChild("ScoreLabel").GetComponent<UILabel>().text,
						r.transform.FindChild("CrownSprite").localScale == Vector3.zero ? null : r.transform.FindChild("CrownSprite").GetComponent<UISprite>().spriteName,
						r.transform.FindChild("Bg1").GetComponent<UISlicedSprite>().spriteName)).ToArray();
				}
			}
		}

		/// <summary>
		/// The play menu's score button opens the leaderboard that the start builds.
		/// </summary>
		static Screens OpenScore()
		{
			Shown(MainMenu, "PlayMenuPanel");
			Click("PlayMenuPanel/ScoreButton");
			Shown(MainMenu, "ScorePanel");
			return Board();
		}

		static Screens Board()
		{
			var s = new Screens { score = Find("01_MainMenu/ScorePanel").GetComponent<ScoreController>() };
			s.map = s.score.mapScoreController;
			s.tabs = s.score.GetComponentInChildren<ScoreMenuController>();
			s.friendsPage = s.score.FriendsGridPanel.transform.parent.gameObject;
			s.worldPage = s.score.WorldGridPanel.transform.parent.gameObject;
			s.mapPage = s.map.transform.parent.gameObject;
			return s;
		}

		/// <summary>Wins the level through the session's own action, as the level's end does.</summary>
		static void Win(string key, int life)
		{
			LevelStatistic level = Profile.GetLevelStatistic(key, GameModes.Normal);
			SessionState session = new SessionState(level, level.LevelSL.gold, level.LevelSL.health,
				Profile.GetCardsInDeck(CardCategories.Tower), Profile.GetCardsInDeck(CardCategories.Magic));
			session.CreepKilled("n_small_creep");
			session.Over(GameStates.Win, 50, life, 0);
			Assert.Null(ProfileManager.Instance.SessionOver(session.CreateSessionAction()).Error);
		}

		/// <summary>
		/// The profile answer with friends that have a score on Level01: the bundled default profile
		/// with a Friends node, given to the MockServer as its default profile and loaded.
		/// </summary>
		static void LoadFriends(params (string id, string name, int score)[] friends)
		{
			string players = string.Join(",", friends.Select(f => "{\"name\":\"Player\",\"children\":[{\"name\":\"Id\",\"data\":\"" + f.id + "\"},{\"name\":\"Name\",\"data\":\"" + f.name
				+ "\"},{\"name\":\"AvatarURL\",\"data\":\"local\"},{\"name\":\"StoryLevels\",\"children\":[{\"name\":\"LevelStatistic\",\"children\":[{\"name\":\"LevelKey\",\"data\":\"Level01\"},{\"name\":\"Mode\",\"data\":\"Normal\"},{\"name\":\"Score\",\"data\":\"" + f.score + "\"}]}]}]}"));
			string text = ((TextAsset)Resources.Load("TextResources/Profiles/default_profile")).text.TrimEnd();
			text = text.Substring(0, text.Length - 2) + ",{\"name\":\"Friends\",\"action\":\"Update\",\"children\":[" + players + "]}]}";
			MockServer.Instance.defaultProfile = new TextAsset(text);
			MockServer.Instance.ignoreSavedProfileOnStart = true;
			ITransaction loaded = ProfileManager.Instance.LoadProfile();
			Assert.True(loaded.IsDone && loaded.Error == null);
			// Its daily bonus taken, as on the map the test opened.
			Profile.Daily = null;
		}

		/// <summary>
		/// From the map, the level info on Level01, whose score button opens the leaderboard on its map
		/// tab; waits for the board.
		/// </summary>
		static Screens OpenFromLevelInfo()
		{
			Click("Map/Level01/Level01");
			Shown(SecondaryMenu, "LevelInfoPanel");
			Click("LevelInfoPanel/ScoreButton");
			Shown(MainMenu, "ScorePanel");
			Engine.Frames(20);
			return Board();
		}

		/// <summary>Back from the leaderboard to the map it was opened over, which settles again.</summary>
		static void Back()
		{
			bool settled = false;
			MainMenu.panels.Single(p => p.name == "LevelSelectPanel").GetComponent<LevelSelectPanelController>().map.FinishedTween += (sender, e) => settled = true;
			Click("ScorePanel/BackButton");
			Shown(MainMenu, "LevelSelectPanel");
			Assert.True(Engine.RunUntil(() => settled, 600), "the map did not settle");
		}

		[Fact]
		public void TheLevelInfosScoreButtonOpensTheMapTabOnThatLevelWithThePlayersWinAndItsArrowsPage()
		{
			OpenMap();
			Win("Level01", 10);
			int best = Profile.GetLevelStatistic("Level01", GameModes.Normal).Score;
			Assert.True(best > 0);

			Screens s = OpenFromLevelInfo();

			Assert.True(s.score.mapsTab.isChecked);
			Assert.False(s.score.friendsTab.isChecked);
			Assert.Equal(Vector3.zero, s.score.transform.localPosition);
			Assert.Equal("Level_01", s.map.LevelSprite.spriteName);
			Assert.Equal("The Old Road", s.map.LevelLabel.text);
			Assert.Equal(new[] { ("1", Profile.Name, best.ToString("#,##0"), "gold_crown", "tFieldLight") }, s.Rows);
			// The grid hidden while its rows were rebuilt is shown again.
			Assert.True(s.map.NormalGridPanel.GetComponentInChildren<UIPanel>().gameObject.activeInHierarchy);
			Assert.Equal(Vector3.zero, s.score.prevMap.transform.localScale);
			Assert.Equal(Vector3.one, s.score.nextMap.transform.localScale);

			// The next arrow shows Boss01, not won yet: an empty board; the arrows swap.
			Click("MapPage/NextMap");
			Engine.Frames(5);
			Assert.Equal("Level_02", s.map.LevelSprite.spriteName);
			Assert.Empty(s.Rows);
			Assert.Equal(Vector3.one, s.score.prevMap.transform.localScale);
			Assert.Equal(Vector3.zero, s.score.nextMap.transform.localScale);
			Click("MapPage/NextMap");
			Assert.Equal(1, s.map.currentMap);

			Click("MapPage/PrevMap");
			Engine.Frames(5);
			Assert.Equal("Level_01", s.map.LevelSprite.spriteName);
			Assert.Single(s.Rows);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		[Fact]
		public void TheMapBoardRanksFriendsOnTheLevelShowsFourAndKeepsThePlayersTrueRankInTheLastRow()
		{
			OpenMap();
			LoadFriends(("f1", "Anna", 900000), ("f2", "Boris", 800000), ("f3", "Clara", 700000), ("f4", "Dmitri", 600000), ("f5", "Elena", 0));

			// Not won yet: the friends alone, the one with no score left out of the rows.
			Screens s = OpenFromLevelInfo();
			Assert.Equal(new[] { "Anna", "Boris", "Clara", "Dmitri" }, s.Rows.Select(r => r.name));
			Assert.Equal(new[] { "gold_crown", "silver_crown", "bronze_crown", null }, s.Rows.Select(r => r.crown));
			Assert.Equal("900,000", s.Rows[0].score);
			Assert.All(s.Rows, r => Assert.Equal("tField", r.bg));

			// Won: the player ranks fifth, shown in the fourth row with its own place.
			Back();
			Win("Level01", 10);
			int best = Profile.GetLevelStatistic("Level01", GameModes.Normal).Score;
			Assert.InRange(best, 1, 599999);
			s = OpenFromLevelInfo();
			Assert.Equal(new[] { ("1", "Anna"), ("2", "Boris"), ("3", "Clara"), ("5", Profile.Name) }, s.Rows.Select(r => (r.place, r.name)));
			Assert.Equal(("5", Profile.Name, best.ToString("#,##0"), (string)null, "tFieldLight"), s.Rows[3]);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		[Fact]
		public void TheTabsCheckOnlyTheClickedTabAndTheMapPageBuildsItsBoardWhenShown()
		{
			Boot();
			Win("Level01", 10);
			Screens s = OpenScore();
			// The background fills the screen's height but the strip's margin.
			Assert.Equal(new Vector3(854, Screen.height - 144, 1), s.tabs.bg.transform.localScale);

			Click("ScoreMenu/WorldTab");
			Assert.Equal(new[] { false, true, false }, new[] { s.tabs.friendsTab.isChecked, s.tabs.worldTab.isChecked, s.tabs.mapTab.isChecked });
			Assert.False(s.mapPage.activeSelf);
			Assert.True(s.worldPage.activeSelf);

			Click("ScoreMenu/MapsTab");
			Engine.Frames(5);
			Assert.Equal(new[] { false, false, true }, new[] { s.tabs.friendsTab.isChecked, s.tabs.worldTab.isChecked, s.tabs.mapTab.isChecked });
			Assert.False(s.worldPage.activeSelf);
			// Opened from the play menu: the board starts on the first level by index.
			Assert.Equal(new[] { "Level01", "Boss01" }, s.map.mapKeys);
			Assert.Equal("Level_01", s.map.LevelSprite.spriteName);
			Assert.Equal(Profile.Name, Assert.Single(s.Rows).name);

			Click("ScoreMenu/FriendsTab");
			Assert.Equal(new[] { true, false, false }, new[] { s.tabs.friendsTab.isChecked, s.tabs.worldTab.isChecked, s.tabs.mapTab.isChecked });
			Assert.False(s.mapPage.activeSelf);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}
	}
}
