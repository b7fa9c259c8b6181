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
	/// level statistics and its friends' ones, reached from the level info's score button, and
	/// the tab strip (ScoreMenuController) that switches the leaderboard's pages.
	/// </summary>
	public class MapScoreTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		/// <summary>The built screens' parts the tests reach.</summary>
		class Screens
		{
			public UIPanelManager menu;
			public ScoreController score;
			public MapScoreController map;
			public ScoreMenuController tabs;
			public LevelInfoController info;
			public UIButtonChangePanel scoreButton;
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
		/// A map board row: the prefab's root is its UIPanel, which the board moves under its grid,
		/// with the backgrounds, place, crown, name, score and avatar under it.
		/// </summary>
		static GameObject MapRow()
		{
			GameObject row = Template("MapScore");
			row.AddComponent<UIPanel>();
			foreach (string bg in new[] { "Bg1", "Bg2", "Bg3" })
			{
				Build<UISlicedSprite>(bg, row.transform, null);
			}
			foreach (string label in new[] { "PlaceLabel", "NameLabel", "ScoreLabel" })
			{
				Build<UILabel>(label, row.transform, null);
			}
			Build<UISprite>("CrownSprite", row.transform, null);
			Build<UITexture>("CardSprite", row.transform, null);
			return row;
		}

		/// <summary>A button that sends the named message with itself to the target, as NGUI's UIButtonMessage does.</summary>
		static GameObject Button(string name, Transform parent, GameObject target, string function)
		{
			return Build<UIButtonMessage>(name, parent, b =>
			{
				b.target = target;
				b.functionName = function;
			}).gameObject;
		}

		/// <summary>
		/// The leaderboard panel: the score controller (friends and world grids, their row prefab,
		/// the tab checkboxes and arrows), its three pages each switched by its tab's checkbox (the
		/// prefab's checkbox-controlled page), the map board with its grids, level art and row
		/// prefab, the map arrows sending the board's paging, and the tab strip whose tab buttons
		/// send their clicks to it.
		/// </summary>
		static UIPanelController ScorePanel(Screens s)
		{
			GameObject friendsRow = Template("Row");
			var rowController = friendsRow.AddComponent<ScoreFriendsRowController>();
			foreach (string label in new[] { "PlaceLabel", "NameLabel", "ScoreLabel" })
			{
				Build<UILabel>(label, friendsRow.transform, null);
			}
			foreach (string bg in new[] { "Bg1", "Bg2", "Bg3" })
			{
				Build<UISlicedSprite>(bg, friendsRow.transform, null);
			}
			Build<UISprite>("CrownSprite", friendsRow.transform, null);
			rowController.shareSocialButtonController = Build<ShareSocialController>("Share", friendsRow.transform, null);
			Fill(rowController);
			GameObject mapRow = MapRow();
			return Panel("ScorePanel", go =>
			{
				s.friendsPage = new GameObject("FriendsPage");
				s.worldPage = new GameObject("WorldPage");
				s.mapPage = new GameObject("MapPage");
				foreach (GameObject page in new[] { s.friendsPage, s.worldPage, s.mapPage })
				{
					page.transform.parent = go.transform;
				}
				s.map = Build<MapScoreController>("MapScore", s.mapPage.transform, m => m.MapScorePrefab = mapRow);
				s.score = go.AddComponent<ScoreController>();
				s.score.uiPanelController = go.GetComponent<UIPanelController>();
				s.score.FriendsRowPrefab = friendsRow;
				s.score.FriendsGridPanel = Build<UIGrid>("FriendsGrid", s.friendsPage.transform, null);
				s.score.WorldGridPanel = Build<UIGrid>("WorldGrid", s.worldPage.transform, null);
				s.score.mapScoreController = s.map;
				s.score.levelInfoController = s.info;
				s.score.prevMap = Button("PrevMap", s.mapPage.transform, s.map.gameObject, "ShowPrevPage");
				s.score.nextMap = Button("NextMap", s.mapPage.transform, s.map.gameObject, "ShowNextPage");
				Fill(s.score);
				// The score's tab looks are one radio group, the friends tab checked.
				s.score.friendsTab.radioButtonRoot = s.score.mapsTab.radioButtonRoot = go.transform;
				s.score.mapsTab.isChecked = false;
				s.map.scoreController = s.score;
				s.tabs = Build<ScoreMenuController>("ScoreMenu", go.transform, null);
				s.tabs.friendsTab.onStateChange = on => s.friendsPage.SetActive(on);
				s.tabs.worldTab.onStateChange = on => s.worldPage.SetActive(on);
				s.tabs.mapTab.onStateChange = on => s.mapPage.SetActive(on);
				foreach (string tab in new[] { "FriendsTab", "WorldTab", "MapsTab" })
				{
					Button(tab, go.transform, s.tabs.gameObject, "OnClickTabHandler");
				}
			});
		}

		static Screens Build()
		{
			var s = new Screens();
			// The level info, with the score button that opens the leaderboard over the level select.
			UIPanelController info = MenuScreensTests.LevelInfoPanel(out s.info, out _, null, go => s.scoreButton = Build<UIButtonChangePanel>("ScoreButton", go.transform, b =>
			{
				b.panelName = "ScorePanel";
				b.backPanelName = "LevelSelectPanel";
			}));
			s.menu = Menu(Panel("LevelSelectPanel"), info, ScorePanel(s));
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
		/// The profile answer with friends that have a score on L1: the bundled default profile
		/// with a Friends node, given to the MockServer as its default profile and loaded.
		/// </summary>
		static void LoadFriends(params (string id, string name, int score)[] friends)
		{
			string players = string.Join(",", friends.Select(f => "{\"name\":\"Player\",\"children\":[{\"name\":\"Id\",\"data\":\"" + f.id + "\"},{\"name\":\"Name\",\"data\":\"" + f.name
				+ "\"},{\"name\":\"AvatarURL\",\"data\":\"local\"},{\"name\":\"StoryLevels\",\"children\":[{\"name\":\"LevelStatistic\",\"children\":[{\"name\":\"LevelKey\",\"data\":\"L1\"},{\"name\":\"Mode\",\"data\":\"Normal\"},{\"name\":\"Score\",\"data\":\"" + f.score + "\"}]}]}]}"));
			string text = ((TextAsset)Resources.Load("TextResources/Profiles/default_profile")).text.TrimEnd();
			text = text.Substring(0, text.Length - 2) + ",{\"name\":\"Friends\",\"action\":\"Update\",\"children\":[" + players + "]}]}";
			MockServer.Instance.defaultProfile = new TextAsset(text);
			MockServer.Instance.ignoreSavedProfileOnStart = true;
			ITransaction loaded = ProfileManager.Instance.LoadProfile();
			Assert.True(loaded.IsDone && loaded.Error == null);
		}

		/// <summary>Opens the level info on L1 and clicks its score button; waits for the board.</summary>
		static void OpenFromLevelInfo(Screens s)
		{
			Go(s.menu, "LevelInfoPanel");
			Assert.Equal("L1", s.info.LevelStatistic.LevelKey);
			Click(s.scoreButton);
			Assert.True(Engine.RunUntil(() => !s.menu.Changing && s.menu.CurrentPanel.name == "ScorePanel", 100));
			Engine.Frames(20);
		}

		[Fact]
		public void TheLevelInfosScoreButtonOpensTheMapTabOnThatLevelWithThePlayersWinAndItsArrowsPage()
		{
			Boot();
			Win("L1", 10);
			int best = Profile.GetLevelStatistic("L1", GameModes.Normal).Score;
			Assert.True(best > 0);
			Screens s = Build();

			OpenFromLevelInfo(s);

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

			// The next arrow shows L2, not won yet: an empty board; the arrows swap.
			Click(s.score.nextMap.transform);
			Engine.Frames(5);
			Assert.Equal("Level_02", s.map.LevelSprite.spriteName);
			Assert.Empty(s.Rows);
			Assert.Equal(Vector3.one, s.score.prevMap.transform.localScale);
			Assert.Equal(Vector3.zero, s.score.nextMap.transform.localScale);
			Click(s.score.nextMap.transform);
			Assert.Equal(1, s.map.currentMap);

			Click(s.score.prevMap.transform);
			Engine.Frames(5);
			Assert.Equal("Level_01", s.map.LevelSprite.spriteName);
			Assert.Single(s.Rows);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		[Fact]
		public void TheMapBoardRanksFriendsOnTheLevelShowsFourAndKeepsThePlayersTrueRankInTheLastRow()
		{
			Boot();
			LoadFriends(("f1", "Anna", 900000), ("f2", "Boris", 800000), ("f3", "Clara", 700000), ("f4", "Dmitri", 600000), ("f5", "Elena", 0));
			Screens s = Build();

			// Not won yet: the friends alone, the one with no score left out of the rows.
			OpenFromLevelInfo(s);
			Assert.Equal(new[] { "Anna", "Boris", "Clara", "Dmitri" }, s.Rows.Select(r => r.name));
			Assert.Equal(new[] { "gold_crown", "silver_crown", "bronze_crown", null }, s.Rows.Select(r => r.crown));
			Assert.Equal("900,000", s.Rows[0].score);
			Assert.All(s.Rows, r => Assert.Equal("tField", r.bg));

			// Won: the player ranks fifth, shown in the fourth row with its own place.
			Go(s.menu, "LevelSelectPanel");
			Win("L1", 10);
			int best = Profile.GetLevelStatistic("L1", GameModes.Normal).Score;
			Assert.InRange(best, 1, 599999);
			OpenFromLevelInfo(s);
			Assert.Equal(new[] { ("1", "Anna"), ("2", "Boris"), ("3", "Clara"), ("5", Profile.Name) }, s.Rows.Select(r => (r.place, r.name)));
			Assert.Equal(("5", Profile.Name, best.ToString("#,##0"), (string)null, "tFieldLight"), s.Rows[3]);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		[Fact]
		public void TheTabsCheckOnlyTheClickedTabAndTheMapPageBuildsItsBoardWhenShown()
		{
			Boot();
			Win("L1", 10);
			Screens s = Build();
			Go(s.menu, "ScorePanel");
			Transform strip = s.tabs.transform.parent;
			// The background fills the screen's height but the strip's margin.
			Assert.Equal(new Vector3(854, Screen.height - 144, 1), s.tabs.bg.transform.localScale);

			Click(strip.FindChild("WorldTab"));
			Assert.Equal(new[] { false, true, false }, new[] { s.tabs.friendsTab.isChecked, s.tabs.worldTab.isChecked, s.tabs.mapTab.isChecked });
			Assert.False(s.mapPage.activeSelf);
			Assert.True(s.worldPage.activeSelf);

			Click(strip.FindChild("MapsTab"));
			Engine.Frames(5);
			Assert.Equal(new[] { false, false, true }, new[] { s.tabs.friendsTab.isChecked, s.tabs.worldTab.isChecked, s.tabs.mapTab.isChecked });
			Assert.False(s.worldPage.activeSelf);
			// Opened from the play menu: the board starts on the first level by index.
			Assert.Equal(new[] { "L1", "L2" }, s.map.mapKeys);
			Assert.Equal("Level_01", s.map.LevelSprite.spriteName);
			Assert.Equal(Profile.Name, Assert.Single(s.Rows).name);

			Click(strip.FindChild("FriendsTab"));
			Assert.Equal(new[] { true, false, false }, new[] { s.tabs.friendsTab.isChecked, s.tabs.worldTab.isChecked, s.tabs.mapTab.isChecked });
			Assert.False(s.mapPage.activeSelf);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}
	}
}
