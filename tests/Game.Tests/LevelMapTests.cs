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
	/// The menu's level map: the level select panel with its level points and grind satellites,
	/// built as the menu scene holds it (every part is a serialized field, none is found by name
	/// but the map object "Map" and the points' "RandomContainer"), over the secondary menu with
	/// the level info.
	/// </summary>
	public class LevelMapTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		/// <summary>The built screen's parts the tests reach.</summary>
		class MapScreen
		{
			public UIPanelManager menu;
			public UIPanelManager secondary;
			public LevelSelectPanelController controller;
			public LevelSelectMap map;
			public LevelInfoController info;

			public LevelPointControl Point(string key)
			{
				return map.GetComponentsInChildren<LevelPointControl>().Single(p => p.levelKey == key);
			}
		}

		/// <summary>
		/// A marker prefab: the button (background, image, collider) on the marker itself, as the
		/// map finds the marker from the clicked button; the stars under their container and the
		/// background's appear animation.
		/// </summary>
		static GameObject PointPrefab()
		{
			GameObject point = Template("LevelPoint");
			point.AddComponent<BoxCollider>();
			UIButtonWithImageController button = point.AddComponent<UIButtonWithImageController>();
			button.background = Build<UISprite>("Background", point.transform, null);
			button.image = Build<UISprite>("Image", point.transform, null);
			LevelPointControl control = point.AddComponent<LevelPointControl>();
			control.button = button;
			control.newLevelAnim = button.background.gameObject.AddComponent<Animation>();
			control.starsContainer = Node("Stars", point.transform);
			control.star1 = Build<UISprite>("Star1", control.starsContainer, null);
			control.star2 = Build<UISprite>("Star2", control.starsContainer, null);
			control.star3 = Build<UISprite>("Star3", control.starsContainer, null);
			control.place = Node("Place", point.transform);
			return point;
		}

		static Transform Node(string name, Transform parent)
		{
			var go = new GameObject(name);
			go.transform.parent = parent;
			return go.transform;
		}

		static LevelPointPlace Place(string key, Transform map, Vector3 position, GameObject prefab, GameObject dot, bool grinds)
		{
			return Build<LevelPointPlace>(key, map, p =>
			{
				p.transform.localPosition = position;
				if (grinds)
				{
					// The grind slots, one per grind index (GrindsHelper.INDEX_COUNT), under the
					// place's first child, named as LevelPointPlace reads it.
					p.randomContainer = Node("RandomContainer", p.transform).gameObject;
					foreach (string slot in new[] { "01", "02", "03", "04" })
					{
						Node(slot, p.randomContainer.transform).localPosition = new Vector3(0, 50, 0);
					}
				}
				p.levelKey = key;
				p.levelPointPrefab = prefab;
				p.dotPrefab = dot;
				p.map = map.GetComponent<LevelSelectMap>();
				p.wayDotsPositions = new[] { new Vector3(-60, 0, 0), new Vector3(-30, 0, 0) };
			});
		}

		static RandomLevelController Satellite(string name, Transform map, GameObject dot)
		{
			return Build<RandomLevelController>(name, map, r =>
			{
				r.gameObject.AddComponent<BoxCollider>();
				r.button = r.gameObject.AddComponent<UIButtonWithImageController>();
				r.button.background = Build<UISprite>("Background", r.transform, null);
				r.button.image = Build<UISprite>("Image", r.transform, null);
				r.place = Node("Place", r.transform);
				r.wayDotPrefab = dot;
			});
		}

		/// <summary>
		/// The menu scene's map screen: the achieve hints the map shows when it settles, the
		/// secondary menu (empty at start, as MenuInitPanel sets it) with the level info and the
		/// level-up notice, and the
		/// main menu's level select panel: its controller, the draggable map panel, the map "Map"
		/// with the points of L1 and L2 (L2 holding the grind slots the editor lists into the
		/// map) and the three grind satellites parked under the map. The play menu comes first.
		/// </summary>
		static MapScreen Build()
		{
			var screen = new MapScreen();
			Build<AchieveHintsManager>("AchieveHints", null, a => Build<UITweenContainer>("Animation", a.transform, null));
			var secondaryGo = new GameObject("SecondaryMenu");
			secondaryGo.SetActive(false);
			screen.secondary = secondaryGo.AddComponent<UIPanelManager>();
			UIPanelController infoPanel = MenuScreensTests.LevelInfoPanel(out screen.info, out _, i =>
			{
				// The grind's reward rows, beside its drop chest.
				i.grindExpLabel = Build<UILabel>("GrindExpLabel", Build<PositionMover>("GrindExpRow", i.transform, null).transform, null);
				i.grindMoneyLabel = Build<UILabel>("GrindMoneyLabel", Build<PositionMover>("GrindMoneyRow", i.transform, null).transform, null);
			});
			infoPanel.transform.parent = secondaryGo.transform;
			UIPanelController levelUp = Panel("LevelUpPanel", go => Fill(go.AddComponent<LevelUpPanelController>()));
			levelUp.transform.parent = secondaryGo.transform;
			screen.secondary.panels = new[] { infoPanel, levelUp };
			screen.secondary.initPanelIndex = -1;
			secondaryGo.SetActive(true);

			GameObject prefab = PointPrefab();
			GameObject dot = Template("WayDot");
			dot.AddComponent<UISprite>();
			UIPanelController levelSelect = Panel("LevelSelectPanel", go =>
			{
				UIDraggablePanel drag = Build<UIDraggablePanel>("MapPanel", go.transform, d => d.gameObject.AddComponent<UIPanel>());
				var mapGo = new GameObject("Map");
				mapGo.transform.parent = drag.transform;
				LevelSelectMap map = screen.map = mapGo.AddComponent<LevelSelectMap>();
				map.draggablePanel = drag;
				Place("L1", mapGo.transform, Vector3.zero, prefab, dot, false);
				LevelPointPlace l2 = Place("L2", mapGo.transform, new Vector3(200, 0, 0), prefab, dot, true);
				map.randomLevelPositions = l2.GetRandomPoints();
				map.normalRandom = Satellite("NormalRandom", mapGo.transform, dot);
				map.mediumRandom = Satellite("MediumRandom", mapGo.transform, dot);
				map.hardRandom = Satellite("HardRandom", mapGo.transform, dot);
				screen.controller = go.AddComponent<LevelSelectPanelController>();
				screen.controller.panel = go.GetComponent<UIPanelController>();
				screen.controller.secondaryMenu = screen.secondary;
				screen.controller.map = map;
				Fill(screen.controller);
			});
			infoPanel.GetComponent<LevelInfoPanelController>().map = screen.map;
			screen.menu = Menu(Panel("PlayMenuPanel"), levelSelect);
			return screen;
		}

		/// <summary>Enters the map and waits until it has settled (its reveals and scrolls done).</summary>
		static void Enter(MapScreen screen)
		{
			bool settled = false;
			screen.map.FinishedTween += (s, e) => settled = true;
			Go(screen.menu, "LevelSelectPanel");
			Assert.True(Engine.RunUntil(() => settled, 600), "the map did not settle");
			Engine.Frames(5);
		}

		static LevelStatistic Story(string key)
		{
			return Profile.GetLevelStatistic(key, GameModes.Normal);
		}

		/// <summary>
		/// Wins L1 through the session's own action (which opens L2 and its three grinds); its won
		/// cards are taken, as its reward panel does.
		/// </summary>
		static void WinFirstLevel()
		{
			LevelStatistic first = Story("L1");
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
		static void EnterAfterWin(MapScreen screen, System.Action underLevelUp = null)
		{
			bool settled = false;
			screen.map.FinishedTween += (s, e) => settled = true;
			Go(screen.menu, "LevelSelectPanel");
			Assert.True(Engine.RunUntil(() => !screen.secondary.Changing && screen.secondary.CurrentPanel != null, 100), "no level-up");
			Assert.Equal("LevelUpPanel", screen.secondary.CurrentPanel.name);
			underLevelUp?.Invoke();
			Click(screen.secondary.CurrentPanel.GetComponent<LevelUpPanelController>().continueButton);
			Assert.True(Engine.RunUntil(() => settled, 600), "the map did not settle");
			Engine.Frames(5);
		}

		static void AssertInfoOn(MapScreen screen, LevelStatistic level)
		{
			Assert.True(Engine.RunUntil(() => !screen.secondary.Changing && screen.secondary.CurrentPanel != null, 100), "no level info");
			Assert.Equal("LevelInfoPanel", screen.secondary.CurrentPanel.name);
			Assert.Same(level, screen.info.LevelStatistic);
		}

		[Fact]
		public void AFreshMapRevealsTheOpenFirstLevelHidesTheLockedOneShowsTheBadgesAndSavesTheLevelSeen()
		{
			Boot();
			Profile.Set("NewShop", true);
			Profile.Set("NewTalents", false);
			Profile.Set("NewCollection", false);
			MapScreen screen = Build();

			Enter(screen);
			LevelPointControl first = screen.Point("L1"), locked = screen.Point("L2");
			Assert.True(first.button.isVisible);
			Assert.Equal("icon_crystal", first.button.background.spriteName);
			Assert.False(first.star1.enabled || first.star2.enabled || first.star3.enabled);
			Assert.False(locked.button.isVisible);
			// No grinds yet: the satellites stay hidden under the map.
			Assert.All(new[] { screen.map.normalRandom, screen.map.mediumRandom, screen.map.hardRandom }, r =>
			{
				Assert.False(r.button.isVisible);
				Assert.Equal("Map", r.transform.parent.name);
			});
			Assert.True(screen.controller.newShopIcon.enabled);
			Assert.False(screen.controller.newTalentIcon.enabled || screen.controller.newCollectionIcon.enabled);
			Assert.Equal(LevelStatistic.Statuses.Seen, Story("L1").Status);
			Assert.Empty(Errors);

			Engine.Reset();
			StartTests.Boot();
			Assert.Equal(LevelStatistic.Statuses.Seen, Story("L1").Status);
			Assert.Equal(LevelStatistic.Statuses.Locked, Story("L2").Status);
		}

		[Fact]
		public void ClickingTheOpenPointOpensTheLevelInfoOnItWhosePlayLoadsItAndTheLockedPointDoesNothing()
		{
			Boot();
			MapScreen screen = Build();
			Enter(screen);
			bool loaded = false;
			LevelManager.Instance.LevelLoaded += (s, e) => loaded = true;

			Click(screen.Point("L2").button);
			Engine.Frames(5);
			Assert.Null(screen.secondary.CurrentPanel);
			Assert.False(screen.secondary.Changing);

			Click(screen.Point("L1").button);
			AssertInfoOn(screen, Story("L1"));
			Click(screen.info.play);
			Assert.True(Engine.RunUntil(() => loaded, 500));
			Assert.Equal(Story("L1").LevelSL.sceneName, Application.loadedLevelName);
			Assert.Empty(Errors);
		}

		[Fact]
		public void AfterAWinTheMapShowsTheLevelUpFirstThenUpgradesTheWonLevelWithItsStarsAndRevealsTheNext()
		{
			Boot();
			WinFirstLevel();
			MapScreen screen = Build();

			EnterAfterWin(screen, () => Assert.False(screen.Point("L2").button.isVisible));
			LevelPointControl won = screen.Point("L1"), next = screen.Point("L2");
			Assert.Equal("icon_sword", won.button.background.spriteName);
			// L1 was won with 2 stars.
			Assert.True(won.star1.enabled && won.star2.enabled);
			Assert.False(won.star3.enabled);
			Assert.True(next.button.isVisible);
			Assert.Equal("icon_crystal", next.button.background.spriteName);
			Assert.Equal(LevelStatistic.Statuses.Cleared, Story("L1").Status);
			Assert.Equal(LevelStatistic.Statuses.Seen, Story("L2").Status);
			// Level 1 of the talent table: the level-up set the talents badge.
			Assert.True(screen.controller.newTalentIcon.enabled);
			// The map moved the last level to the revealed one; the won point's click takes it back.
			Assert.Equal("L2", Profile.LastLevel);
			Click(won.button);
			AssertInfoOn(screen, Story("L1"));
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheGrindsAppearBesideTheNextLevelOnlyOnceItIsRevealedAndOpenTheirInfo()
		{
			Boot();
			WinFirstLevel();
			MapScreen screen = Build();
			RandomLevelController[] grinds = { screen.map.normalRandom, screen.map.mediumRandom, screen.map.hardRandom };

			EnterAfterWin(screen, () => Assert.All(grinds, r => Assert.False(r.button.isVisible)));
			Assert.All(grinds, r =>
			{
				Assert.True(r.button.isVisible);
				// Each in the slot of its grind's index.
				Assert.Equal(r.LevelStat.LevelSL.index.ToString("00"), r.transform.parent.name);
				Assert.Equal("RandomContainer", r.transform.parent.parent.name);
				Assert.Equal("L2", NGUITools.FindInParents<LevelPointPlace>(r.gameObject).levelKey);
				Assert.Equal(LevelStatistic.Statuses.Seen, r.LevelStat.Status);
			});
			Assert.Equal(3, grinds.Select(r => r.transform.parent).Distinct().Count());

			Click(screen.map.normalRandom.button);
			AssertInfoOn(screen, Profile.Grinds[GameModes.RandomEasy]);
			Assert.Equal(GameModes.RandomEasy, Profile.LastMode);
			Assert.Empty(Errors);
		}
	}
}
