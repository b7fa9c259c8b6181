using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.level;
using com.fenbenix.td.logic;
using UnityEngine;

/// <summary>
/// The start's menu scene: the level map and the panels that open over it for a level.
/// </summary>
public partial class ConnectionController
{
	/// <summary>
	/// The main menu's level select panel with its map, and the secondary menu's panels the map
	/// opens over itself: the level info, the level-up notice, the reward cards, the daily bonus
	/// and the loot mini-game (a forgotten loot); the achievement hints the map shows as it settles.
	/// </summary>
	private static void LevelMapScreens(MenuScreens screens, GameObject menu, GameObject secondary)
	{
		AchieveHints();
		screens.MainPanels.Add(LevelSelectPanel(screens, menu));
		screens.SecondaryPanels.Add(LevelInfoPanel(screens, secondary));
		screens.SecondaryPanels.Add(LevelUpPanel(secondary));
		UIPanelController reward = SecondaryPanel(secondary, "PANEL_Reward");
		SessionRewardPanelController rewardPanel = RewardPanel(reward);
		screens.SecondaryPanels.Add(reward);
		screens.SecondaryPanels.Add(DailyBonusPanel(screens, secondary));
		UIPanelController loot = SecondaryPanel(secondary, "LootMiniGame");
		LootPanel(loot, rewardPanel);
		screens.SecondaryPanels.Add(loot);
	}

	/// <summary>
	/// A panel of the secondary menu: it sleeps until shown and slides in and out (a frame here),
	/// so a switch asked while one slides is dropped, as the map's pending screens rely on.
	/// </summary>
	private static UIPanelController SecondaryPanel(GameObject secondary, string name)
	{
		UIPanelController panel = BlankPanel(secondary, name);
		panel.tweenContainer = panel.gameObject.AddComponent<UITweenContainer>();
		panel.tweenContainer.alfaTweens = new[] { new UITweenContainer.TargetTweenColorAlfa { target = panel.gameObject, duration = 0.1f } };
		return panel;
	}

	/// <summary>
	/// The achievement hints "AchieveHints" the map shows as it settles: the manager with the goal
	/// it shows (its widgets placeholders) and its show animation.
	/// </summary>
	private static void AchieveHints()
	{
		SceneObject<AchieveHintsManager>("AchieveHints", a =>
		{
			Child(a.gameObject, "Animation").AddComponent<UITweenContainer>();
			a.achieveController = AchieveItemPrefab(a.gameObject).GetComponent<AchieveItemController>();
		});
	}

	/// <summary>
	/// The main menu's "LevelSelectPanel": LevelSelectPanelController over the map, the map's
	/// buttons (which hide while a panel other than the level info is open over the map) with the
	/// new shop, talents and collection badges, the tint over the map while a panel is open, and
	/// the Back button to the play menu (the panel goes back there also when the menu reopens
	/// on the map after a level or the intro comics).
	/// </summary>
	private static UIPanelController LevelSelectPanel(MenuScreens screens, GameObject menu)
	{
		UIPanelController panel = BlankPanel(menu, "LevelSelectPanel");
		panel.backPanelName = "PlayMenuPanel";
		GameObject go = panel.gameObject;
		LevelSelectPanelController controller = go.AddComponent<LevelSelectPanelController>();
		controller.panel = panel;
		controller.secondaryMenu = screens.Secondary;
		controller.map = screens.Map = LevelMap(go, menu);
		GameObject buttons = MapButtons(go, screens.Secondary);
		controller.buttonsTweenContainer = buttons.AddComponent<UITweenContainer>();
		controller.newCollectionIcon = Child(buttons.transform.FindChild("CollectionButton").gameObject, "NewIcon").AddComponent<UISprite>();
		controller.newShopIcon = Child(buttons.transform.FindChild("ShopButton").gameObject, "NewIcon").AddComponent<UISprite>();
		controller.newTalentIcon = Child(buttons.transform.FindChild("TalentButton").gameObject, "NewIcon").AddComponent<UISprite>();
		controller.disableTweenContainer = Child(go, "Disable").AddComponent<UITweenContainer>();
		Message(Child(go, "BackButton"), menu, "Back");
		return panel;
	}

	/// <summary>
	/// The draggable map panel "MapPanel" with the map "Map": a level point place for each story
	/// level (by index, left to right, each after the first with the way dots from the one
	/// before), a level with grinds (satellites) holding the grind slots "RandomContainer" that
	/// the map lists, and the three grind satellites, parked under the map. The point and way dot
	/// templates lie beside the panel, which wakes its whole tree as it shows.
	/// </summary>
	private static LevelSelectMap LevelMap(GameObject panel, GameObject menu)
	{
		GameObject holder = Child(menu, "MapPrefabs");
		holder.SetActive(false);
		GameObject point = LevelPointPrefab(holder);
		GameObject dot = Child(holder, "WayDot");
		dot.AddComponent<UISprite>();

		GameObject mapPanel = Child(panel, "MapPanel");
		mapPanel.AddComponent<UIPanel>();
		GameObject mapObject = Child(mapPanel, "Map");
		LevelSelectMap map = mapObject.AddComponent<LevelSelectMap>();
		map.draggablePanel = mapPanel.AddComponent<UIDraggablePanel>();
		var slots = new List<LevelSelectMap.RandomLevelPos>();
		LevelSL[] story = ResourceManager.Instance.Levels.levels.Where(l => l.mode == GameModes.Normal).OrderBy(l => l.index).ToArray();
		for (int i = 0; i < story.Length; i++)
		{
			LevelPointPlace place = LevelPlace(map, story[i], new Vector3(200 * i, 0, 0), i > 0, point, dot);
			if (story[i].satellites > 0)
				slots.AddRange(place.GetRandomPoints());
		}
		map.randomLevelPositions = slots.ToArray();
		map.normalRandom = Satellite(mapObject, "NormalRandom", dot);
		map.mediumRandom = Satellite(mapObject, "MediumRandom", dot);
		map.hardRandom = Satellite(mapObject, "HardRandom", dot);
		return map;
	}

	/// <summary>
	/// A level point: the button (background, image, collider) on the point itself, as the map
	/// finds the point from the clicked button; the stars under their container, the
	/// background's appear animation and the place the grinds' way dots start from.
	/// </summary>
	private static GameObject LevelPointPrefab(GameObject holder)
	{
		GameObject point = Child(holder, "LevelPoint");
		point.AddComponent<BoxCollider>();
		UIButtonWithImageController button = point.AddComponent<UIButtonWithImageController>();
		button.background = Child(point, "Background").AddComponent<UISprite>();
		button.image = Child(point, "Image").AddComponent<UISprite>();
		LevelPointControl control = point.AddComponent<LevelPointControl>();
		control.button = button;
		control.newLevelAnim = button.background.gameObject.AddComponent<Animation>();
		control.starsContainer = Child(point, "Stars").transform;
		control.star1 = Child(control.starsContainer.gameObject, "Star1").AddComponent<UISprite>();
		control.star2 = Child(control.starsContainer.gameObject, "Star2").AddComponent<UISprite>();
		control.star3 = Child(control.starsContainer.gameObject, "Star3").AddComponent<UISprite>();
		control.place = Child(point, "Place").transform;
		return point;
	}

	/// <summary>
	/// A story level's place on the map, named as its key: a level with grinds holds first the
	/// slots "RandomContainer" (one a grind index, "01".."04", above the point).
	/// </summary>
	private static LevelPointPlace LevelPlace(LevelSelectMap map, LevelSL level, Vector3 position, bool way, GameObject point, GameObject dot)
	{
		GameObject go = Child(map.gameObject, level.key);
		go.transform.localPosition = position;
		if (level.satellites > 0)
		{
			GameObject container = Child(go, "RandomContainer");
			for (int index = 1; index <= GrindsHelper.INDEX_COUNT; index++)
			{
				Child(container, index.ToString("00")).transform.localPosition = new Vector3(40 * index - 100, 60, 0);
			}
		}
		LevelPointPlace place = go.AddComponent<LevelPointPlace>();
		place.levelKey = level.key;
		place.levelPointPrefab = point;
		place.dotPrefab = dot;
		place.map = map;
		place.wayDotsPositions = way ? new[] { new Vector3(-150, 0, 0), new Vector3(-100, 0, 0), new Vector3(-50, 0, 0) } : new Vector3[0];
		return place;
	}

	/// <summary>
	/// A grind satellite: its button (background, image, collider) and the place its way dots end.
	/// </summary>
	private static RandomLevelController Satellite(GameObject map, string name, GameObject dot)
	{
		GameObject go = Child(map, name);
		go.AddComponent<BoxCollider>();
		RandomLevelController satellite = go.AddComponent<RandomLevelController>();
		satellite.button = go.AddComponent<UIButtonWithImageController>();
		satellite.button.background = Child(go, "Background").AddComponent<UISprite>();
		satellite.button.image = Child(go, "Image").AddComponent<UISprite>();
		satellite.place = Child(go, "Place").transform;
		satellite.wayDotPrefab = dot;
		return satellite;
	}

	/// <summary>
	/// The secondary menu's "LevelInfoPanel": LevelInfoPanelController with the level info, the
	/// deck of its slots, the card popup and the map it moves; its score button opens the main
	/// menu's leaderboard on the level, coming back to the map; its Back button closes it.
	/// </summary>
	private static UIPanelController LevelInfoPanel(MenuScreens screens, GameObject secondary)
	{
		UIPanelController panel = SecondaryPanel(secondary, "LevelInfoPanel");
		GameObject go = panel.gameObject;
		GameObject holder = Child(secondary, "LevelInfoPrefabs");
		holder.SetActive(false);
		LevelInfoPanelController controller = go.AddComponent<LevelInfoPanelController>();
		controller.panel = panel;
		controller.map = screens.Map;
		controller.levelInfo = screens.LevelInfo = LevelInfo(go, holder);
		controller.deckPanel = DeckView(go, holder);
		controller.infoCardController = screens.InfoCard;
		ChangePanelButton(go, "ScoreButton", screens.Main, "ScorePanel", "LevelSelectPanel");
		Message(Child(go, "BackButton"), secondary, "Back");
		return panel;
	}

	/// <summary>
	/// The level info "LevelInfo": its enemies, the story level's parts (the two featured goals,
	/// the first of which moves aside for a second; the rewards, whose rows move aside for the
	/// drop icon; the score and stars), the grind's parts (difficulty, pattern, rewards beside the
	/// drop chest), the goals' hint, and its other widgets and buttons (Play, the arrows, ...) as
	/// placeholders.
	/// </summary>
	private static LevelInfoController LevelInfo(GameObject panel, GameObject holder)
	{
		GameObject go = Child(panel, "LevelInfo");
		LevelInfoController info = go.AddComponent<LevelInfoController>();
		info.enemies = Enemies(go, holder);
		info.achivePanel = Child(go, "AchivePanel");
		info.achieve1 = AchieveButton(info.achivePanel, "Achieve1");
		info.achieve1.gameObject.AddComponent<PositionMover>();
		info.achieve2 = AchieveButton(info.achivePanel, "Achieve2");
		info.rewardPanel = Child(go, "RewardPanel");
		info.expLabel = RewardRow(info.rewardPanel, "Exp");
		info.moneyLabel = RewardRow(info.rewardPanel, "Money");
		info.drop = Child(info.rewardPanel, "Drop").AddComponent<UISprite>();
		info.grindRewardPanel = Child(go, "GrindRewardPanel");
		info.grindExpLabel = RewardRow(info.grindRewardPanel, "GrindExp");
		info.grindMoneyLabel = RewardRow(info.grindRewardPanel, "GrindMoney");
		info.grindDrop = Child(info.grindRewardPanel, "GrindDrop").AddComponent<UISprite>();
		info.difficultyPanel = Child(go, "DifficultyPanel");
		info.difficultyLabel = Child(info.difficultyPanel, "DifficultyLabel").AddComponent<UILabel>();
		info.patternPanel = Child(go, "PatternPanel");
		info.patternIcon = Child(info.patternPanel, "PatternIcon").AddComponent<UISprite>();
		info.scorePanel = Child(go, "ScorePanel");
		info.score = Child(info.scorePanel, "Score").AddComponent<UILabel>();
		info.hint = Child(go, "Hint");
		info.hintTitle = Child(info.hint, "Title").AddComponent<UILabel>();
		info.hintDescription = Child(info.hint, "Description").AddComponent<UILabel>();
		Placeholders(info);
		return info;
	}

	/// <summary>
	/// A reward row: its label under the row that moves.
	/// </summary>
	private static UILabel RewardRow(GameObject parent, string name)
	{
		GameObject row = Child(parent, name + "Row");
		row.AddComponent<PositionMover>();
		return Child(row, name + "Label").AddComponent<UILabel>();
	}

	/// <summary>
	/// The level's enemies: an icon a creep kind (the template's collider and sprite), and the
	/// hint over the icon the mouse is on.
	/// </summary>
	private static IconEnemiesController Enemies(GameObject info, GameObject holder)
	{
		GameObject icon = Child(holder, "EnemyIcon");
		icon.AddComponent<BoxCollider>();
		icon.AddComponent<WaveIconController>().sprite = Child(icon, "Sprite").AddComponent<UISprite>();
		IconEnemiesController enemies = Child(info, "Enemies").AddComponent<IconEnemiesController>();
		enemies.waveIconPrefab = icon;
		enemies.hint = Child(enemies.gameObject, "Hint").transform;
		enemies.hintLabel = Child(enemies.hint.gameObject, "Label").AddComponent<UILabel>();
		enemies.hintBackground = Child(enemies.hint.gameObject, "Background").AddComponent<UISprite>();
		return enemies;
	}

	/// <summary>
	/// The deck of the level info "Deck": the tower and magic grids of its slots, each slot from
	/// the deck slot template (as the collection's).
	/// </summary>
	private static DeckPanelViewController DeckView(GameObject panel, GameObject holder)
	{
		GameObject go = Child(panel, "Deck");
		go.AddComponent<EqualizationStruct>();
		DeckPanelViewController deck = go.AddComponent<DeckPanelViewController>();
		deck.ViewCardItemPref = DeckSlot(holder);
		deck.towerDeckPanel = Child(go, "TowerDeck").AddComponent<UIGrid>();
		deck.magicDeckPanel = Child(go, "MagicDeck").AddComponent<UIGrid>();
		return deck;
	}

	/// <summary>
	/// The secondary menu's "LevelUpPanel" the map opens after a level-up: its labels and its
	/// Continue and share buttons (placeholders).
	/// </summary>
	private static UIPanelController LevelUpPanel(GameObject secondary)
	{
		UIPanelController panel = SecondaryPanel(secondary, "LevelUpPanel");
		Placeholders(panel.gameObject.AddComponent<LevelUpPanelController>());
		return panel;
	}

	/// <summary>
	/// The secondary menu's "DailyBonusGame" the map opens while the profile holds a daily bonus:
	/// DailyBonusManager with its grid of five days, each from the day template (under a holder
	/// beside the panel), the card popup the taken card shows on, and its button and labels.
	/// </summary>
	private static UIPanelController DailyBonusPanel(MenuScreens screens, GameObject secondary)
	{
		UIPanelController panel = SecondaryPanel(secondary, "DailyBonusGame");
		GameObject go = panel.gameObject;
		GameObject holder = Child(secondary, "DailyBonusPrefabs");
		holder.SetActive(false);
		Child(go, "Grid").AddComponent<UIGrid>();
		DailyBonusManager daily = go.AddComponent<DailyBonusManager>();
		daily.infoCardController = screens.InfoCard;
		daily.DailyBonusItemPrefab = DailyDay(holder);
		Placeholders(daily);
		return panel;
	}

	/// <summary>
	/// A day of the daily bonus: its check box, fade and "today" tween on the root, the card
	/// under it (its art and widgets placeholders), the check and unlock effects and the day's
	/// number, found by name.
	/// </summary>
	private static GameObject DailyDay(GameObject holder)
	{
		GameObject day = Child(holder, "DailyDay");
		day.AddComponent<UICheckbox>().checkSprite = Child(day, "Check").AddComponent<UISprite>();
		day.AddComponent<UIPanelAlpha>();
		day.AddComponent<UITweenContainer>();
		GameObject card = Child(day, "MediumCard");
		MediumCardController medium = card.AddComponent<MediumCardController>();
		medium.cardSprite = AtlasSprite(card, "CardSprite");
		Placeholders(medium);
		Child(day, "fxSetGalochka").AddComponent<ParticleSystem>();
		Child(day, "fxBlockedTalentOpen").AddComponent<ParticleSystem>();
		Child(day, "DescriptionLabel").AddComponent<UILabel>();
		return day;
	}
}
