using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start's menu scene: the talents, the achievements, the leaderboards and the encyclopedia.
/// </summary>
public partial class ConnectionController
{
	/// <summary>
	/// The secondary menu's talents panel and the main menu's achievements, score and
	/// encyclopedia panels. The templates these screens copy lie under an inactive holder beside
	/// the menus (a panel wakes its whole tree as it shows), so they never wake.
	/// </summary>
	private static void ProgressScreens(MenuScreens screens, GameObject menu, GameObject secondary)
	{
		var templates = new GameObject("ProgressPrefabs");
		templates.SetActive(false);
		screens.SecondaryPanels.Add(TalentsPanel(secondary, templates));
		screens.MainPanels.Add(AchievesPanel(menu, templates));
		screens.MainPanels.Add(ScorePanel(screens, menu, templates));
		screens.MainPanels.Add(EncyclopediaPanel(menu, templates));
	}

	/// <summary>
	/// The secondary menu's talents panel "TalentsPanel", asleep until shown: the talents menu
	/// "TalentsMenu" (TalentMenuController; the radio group of the talent cells, which the cells
	/// find by name) with the grid of cells, the strips of the talent levels, and the deck
	/// "TalentsDeck" under a holder (the deck finds the menu on its grandparent) that shows the
	/// chosen talent: its copy of the cell, the labels it finds by name, and its buy button, which
	/// its click handler asks to be named "PlusButton"; the Back button closes the panel.
	/// </summary>
	private static UIPanelController TalentsPanel(GameObject secondary, GameObject templates)
	{
		UIPanelController panel = BlankPanel(secondary, "TalentsPanel");
		GameObject icon = TalentIcon(templates);
		GameObject strip = Child(templates, "TalentStrip");
		Child(strip, "Level").AddComponent<UILabel>();
		GameObject menuObject = Child(panel.gameObject, "TalentsMenu");
		TalentMenuController talentMenu = menuObject.AddComponent<TalentMenuController>();
		GameObject gridObject = Child(menuObject, "Grid");
		talentMenu.grid = gridObject.AddComponent<TalentsGridController>();
		talentMenu.grid.grid = gridObject.AddComponent<UIGrid>();
		talentMenu.grid.talentIconPrefab = icon;
		talentMenu.talentGridStripPrefab = strip;
		talentMenu.talentGridStripPapa = Child(menuObject, "Strips").AddComponent<UIGrid>().transform;

		GameObject deckObject = Child(Child(menuObject, "DeckHolder"), "TalentsDeck");
		TalentDeckController deck = deckObject.AddComponent<TalentDeckController>();
		deck.talentIconPrefab = icon;
		deck.currSprite = Child(deckObject, "CurrSprite").AddComponent<UISprite>();
		deck.textBg = Child(deckObject, "TextBg").AddComponent<UISprite>();
		foreach (string label in new[] { "requiredText", "talentName", "talentDescription" })
		{
			Child(deckObject, label).AddComponent<UILabel>();
		}
		GameObject plus = Child(deckObject, "PlusButton");
		plus.AddComponent<BoxCollider>();
		Child(plus, "Background").AddComponent<UISlicedSprite>();
		Child(plus, "Image").AddComponent<UISprite>();
		Child(plus, "Buy").AddComponent<UILabel>();
		Child(plus, "BuyGold").AddComponent<UILabel>();
		deck.plusButton = plus.AddComponent<UIButtonWithImageController>();
		Message(Child(panel.gameObject, "BackButton"), secondary, "Back");
		return panel;
	}

	/// <summary>
	/// A talent cell: the checkbox (which tells its item it was checked) and the container of the
	/// two tweens the deck's copy moves by on the root, the item under it with its art, price,
	/// effects and lock, whose scale and fade tweens play as the talent unlocks.
	/// </summary>
	private static GameObject TalentIcon(GameObject templates)
	{
		GameObject root = Child(templates, "TalentIcon");
		root.AddComponent<BoxCollider>();
		UICheckbox check = root.AddComponent<UICheckbox>();
		check.checkSprite = Child(root, "Check").AddComponent<UISprite>();
		root.AddComponent<UITweenContainer>().vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3(), new UITweenContainer.TargetTweenVector3 { type = UITweenContainer.TweenVector3Types.Position } };
		GameObject item = Child(root, "Item");
		TalentItemController talent = item.AddComponent<TalentItemController>();
		Placeholders(talent);
		talent.blocked.gameObject.AddComponent<TweenScale>().enabled = false;
		talent.blocked.gameObject.AddComponent<TweenColorAlfa>().enabled = false;
		check.eventReceiver = item;
		return root;
	}

	/// <summary>
	/// The main menu's achievements panel "AchievesPanel", asleep until shown: the page arrows
	/// (which wake before the screen, as it plays their tweens as it wakes), the screen with its
	/// progress bar, the switches between the list of all achievements and the levels' list, the
	/// two lists under the clip panel one page (896) wide, each grid sliding a page at a time,
	/// moved by its own position tween, and laid out in two columns (the item's background 396
	/// wide plus 52) of five (all) or four (levels) items; the page dots go on the screen. The
	/// Back button returns to the play menu.
	/// </summary>
	private static UIPanelController AchievesPanel(GameObject menu, GameObject templates)
	{
		UIPanelController panel = BlankPanel(menu, "AchievesPanel");
		GameObject go = panel.gameObject;
		Message(Child(go, "BackButton"), menu, "Back");
		Func<string, UIButtonController> arrow = name =>
		{
			UIButtonController button = Button(go, name);
			button.gameObject.AddComponent<BoxCollider>();
			button.gameObject.AddComponent<UITweenContainer>();
			return button;
		};
		UIButtonController left = arrow("LeftButton"), right = arrow("RightButton");

		GameObject screen = Child(go, "Achieves");
		AchievesPanelController achieves = screen.AddComponent<AchievesPanelController>();
		achieves.uiPanelController = panel;
		achieves.leftBtn = left;
		achieves.rightBtn = right;
		GameObject item = AchieveItemPrefab(templates);
		item.GetComponent<AchieveItemController>().bg_inactive.transform.localScale = new Vector3(396, 100, 1);
		achieves.AchieveItemPrefab = item;
		GameObject dot = Child(templates, "AchievePage");
		AchieveCirclePageController page = dot.AddComponent<AchieveCirclePageController>();
		page.circle = Child(dot, "Circle").AddComponent<UISprite>();
		page.actived = Child(dot, "Actived").AddComponent<UISprite>();
		achieves.AchieveCirclePagePrefab = dot;

		SliderPercentageController slider = Child(screen, "Slider").AddComponent<SliderPercentageController>();
		slider._progressBar = slider.gameObject.AddComponent<UISlider>();
		slider._loadText = Child(slider.gameObject, "Label").AddComponent<UILabel>();
		GameObject switches = Child(screen, "Switches");
		achieves.switchAll = TabCheckbox(switches, "AllSwitch", true);
		achieves.switchLevels = TabCheckbox(switches, "LevelsSwitch", false);
		foreach (UIImageCheckbox box in new[] { achieves.switchAll, achieves.switchLevels })
		{
			box.gameObject.AddComponent<UIImageCheckboxSettings>().target = Child(box.gameObject, "Icon").AddComponent<UISprite>();
		}
		GameObject lists = Child(screen, "Lists");
		lists.AddComponent<UIPanel>().clipRange = new Vector4(0, 0, 896, 600);
		Func<string, int, ListSlide2> list = (name, rows) =>
		{
			GameObject gridObject = Child(lists, name);
			UIGrid grid = gridObject.AddComponent<UIGrid>();
			grid.arrangement = UIGrid.Arrangement.Vertical;
			grid.maxPerLine = rows;
			gridObject.AddComponent<TweenPosition>().enabled = false;
			gridObject.AddComponent<UITweenContainer>().vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3 { type = UITweenContainer.TweenVector3Types.Position, target = gridObject, duration = 0.5f } };
			ListSlide2 slide = gridObject.AddComponent<ListSlide2>();
			slide.target = gridObject.transform;
			slide._panel = panel;
			return slide;
		};
		achieves.listSlideAll = list("All", 5);
		achieves.listSlideLevels = list("Levels", 4);
		achieves.allGridPanel = achieves.listSlideAll.GetComponent<UIGrid>();
		achieves.levelsGridPanel = achieves.listSlideLevels.GetComponent<UIGrid>();
		return panel;
	}

	/// <summary>
	/// A tab's checkbox: its collider, label and sprite, one of the radio group under its parent.
	/// </summary>
	private static UIImageCheckbox TabCheckbox(GameObject parent, string name, bool isChecked)
	{
		GameObject tab = Child(parent, name);
		tab.AddComponent<BoxCollider>();
		UIImageCheckbox box = tab.AddComponent<UIImageCheckbox>();
		box.label = Child(tab, "Label").AddComponent<UILabel>();
		box.target = Child(tab, "Background").AddComponent<UISprite>();
		box.radioButtonRoot = parent.transform;
		box.isChecked = isChecked;
		return box;
	}

	/// <summary>
	/// The main menu's leaderboard panel "ScorePanel". It wakes with the menu and stays awake,
	/// parked off screen while closed (ScoreController parks it so), so its pages are ready
	/// whichever way it opens: ScoreController with its three pages, each a panel of a tab
	/// manager of its own (the friends page first) that the tabs' checkboxes switch
	/// (ScoreController checks the friends or map tab to switch page): the friends and world grids
	/// with their labels, paging arrows and row template, and the map board (MapScoreController)
	/// with its grids, level art, row template and arrows. ScoreMenuController's strip holds the
	/// tabs "FriendsTab", "WorldTab" and "MapsTab" (named as its click handler reads them), each
	/// with its look checkbox, and the background it sizes. The Back button returns to the panel
	/// it came from.
	/// </summary>
	private static UIPanelController ScorePanel(MenuScreens screens, GameObject menu, GameObject templates)
	{
		GameObject go = Child(menu, "ScorePanel");
		go.SetActive(false);
		go.transform.localPosition = new Vector3(0, 10000, 0);
		UIPanelController panel = go.AddComponent<UIPanelController>();
		ScoreController score = go.AddComponent<ScoreController>();
		score.uiPanelController = panel;
		score.levelInfoController = screens.LevelInfo;
		score.FriendsRowPrefab = ScoreRowPrefab(templates);
		Message(Child(go, "BackButton"), menu, "Back");

		GameObject pagesObject = Child(go, "Pages");
		UIPanelManager pages = pagesObject.AddComponent<UIPanelManager>();
		Func<string, GameObject> page = name =>
		{
			GameObject pageObject = Child(pagesObject, name);
			pageObject.AddComponent<UIPanelController>().deactivateOnDismiss = true;
			return pageObject;
		};
		GameObject friends = page("FriendsPage"), world = page("WorldPage"), maps = page("MapPage");
		pages.panels = new[] { friends, world, maps }.Select(p => p.GetComponent<UIPanelController>()).ToArray();
		Func<GameObject, string, UILabel> label = (parent, name) => Child(parent, name).AddComponent<UILabel>();
		Func<GameObject, string, GameObject, string, GameObject> arrow = (parent, name, target, function) =>
		{
			GameObject button = Child(parent, name);
			Message(button, target, function);
			return button;
		};
		score.FriendsGridPanel = Child(friends, "FriendsGrid").AddComponent<UIGrid>();
		score.FriendsTotalLabel = label(friends, "FriendsTotalLabel");
		score.FriendsBonusLabel = label(friends, "FriendsBonusLabel");
		score.FriendsPlaceLabel = label(friends, "FriendsPlaceLabel");
		score.FriendsScoreLabel = label(friends, "FriendsScoreLabel");
		score.prevFiends = arrow(friends, "PrevFriends", go, "FriendsShowPrevPage");
		score.nextFiends = arrow(friends, "NextFriends", go, "FriendsShowNextPage");
		score.WorldGridPanel = Child(world, "WorldGrid").AddComponent<UIGrid>();
		score.WorldPlaceLabel = label(world, "WorldPlaceLabel");
		score.WorldScoreLabel = label(world, "WorldScoreLabel");
		score.prevWorld = arrow(world, "PrevWorld", go, "WorldShowPrevPage");
		score.nextWorld = arrow(world, "NextWorld", go, "WorldShowNextPage");

		MapScoreController map = Child(maps, "MapScore").AddComponent<MapScoreController>();
		map.scoreController = score;
		map.MapScorePrefab = MapScoreRowPrefab(templates);
		foreach (string grid in new[] { "NormalGridPanel", "HeroicGridPanel", "RushGridPanel", "PortalGridPanel" })
		{
			typeof(MapScoreController).GetField(grid).SetValue(map, Child(map.gameObject, grid).AddComponent<UIGrid>());
		}
		map.LevelSprite = Child(map.gameObject, "LevelSprite").AddComponent<UISprite>();
		map.LevelLabel = label(map.gameObject, "LevelLabel");
		score.mapScoreController = map;
		score.prevMap = arrow(maps, "PrevMap", map.gameObject, "ShowPrevPage");
		score.nextMap = arrow(maps, "NextMap", map.gameObject, "ShowNextPage");

		GameObject strip = Child(go, "ScoreMenu");
		ScoreMenuController tabs = strip.AddComponent<ScoreMenuController>();
		tabs.bg = Child(strip, "Bg");
		tabs.bg.AddComponent<UISlicedSprite>();
		UITabControl control = strip.AddComponent<UITabControl>();
		control.panelManager = pages;
		Func<string, string, bool, UITabControl.TabLink> tab = (name, pageName, isChecked) =>
		{
			UIImageCheckbox box = TabCheckbox(strip, name, isChecked);
			Message(box.gameObject, strip, "OnClickTabHandler");
			UICheckbox look = Child(box.gameObject, "Selected").AddComponent<UICheckbox>();
			look.checkSprite = look.gameObject.AddComponent<UISprite>();
			look.startsChecked = isChecked;
			return new UITabControl.TabLink { checkbox = box, panelName = pageName };
		};
		control.tabs = new[] { tab("FriendsTab", "FriendsPage", true), tab("WorldTab", "WorldPage", false), tab("MapsTab", "MapPage", false) };
		Func<int, UICheckbox> selected = i => control.tabs[i].checkbox.GetComponentsInChildren<UICheckbox>(true)[0];
		tabs.friendsTab = selected(0);
		tabs.worldTab = selected(1);
		tabs.mapTab = selected(2);
		score.friendsTab = control.tabs[0].checkbox;
		score.mapsTab = control.tabs[2].checkbox;
		go.SetActive(true);
		return panel;
	}

	/// <summary>
	/// A leaderboard row: the labels, backgrounds and crown it finds by name, the avatar, and the
	/// share button it shows on the player's own row (its icon a placeholder).
	/// </summary>
	private static GameObject ScoreRowPrefab(GameObject templates)
	{
		GameObject row = Child(templates, "ScoreRow");
		ScoreFriendsRowController controller = row.AddComponent<ScoreFriendsRowController>();
		ScoreRowParts(row);
		controller.avatarSprite = Child(row, "AvatarSprite").AddComponent<UITexture>();
		GameObject share = Child(row, "ShareButton");
		controller.shareSocialButtonController = share.AddComponent<ShareSocialController>();
		controller.shareSocialButtonController.iconSprite = Child(share, "Icon").AddComponent<UISprite>();
		return row;
	}

	/// <summary>
	/// A map board row: the prefab's root is its UIPanel, which the board moves under its grid,
	/// with the parts it finds by name and the avatar "CardSprite".
	/// </summary>
	private static GameObject MapScoreRowPrefab(GameObject templates)
	{
		GameObject row = Child(templates, "MapScoreRow");
		row.AddComponent<UIPanel>();
		ScoreRowParts(row);
		Child(row, "CardSprite").AddComponent<UITexture>();
		return row;
	}

	/// <summary>
	/// A row's backgrounds, place, name and score labels and crown, named as the rows find them.
	/// </summary>
	private static void ScoreRowParts(GameObject row)
	{
		foreach (string bg in new[] { "Bg1", "Bg2", "Bg3" })
		{
			Child(row, bg).AddComponent<UISlicedSprite>();
		}
		foreach (string label in new[] { "PlaceLabel", "NameLabel", "ScoreLabel" })
		{
			Child(row, label).AddComponent<UILabel>();
		}
		Child(row, "CrownSprite").AddComponent<UISprite>();
	}

	/// <summary>
	/// The main menu's encyclopedia panel "EncyclopediaPanel" (the console's
	/// openallitemencyclopedia finds it by name), asleep until shown, with
	/// PanelEncyclopediaController: its tabs "Enemy", "Card" and "Story" (panels of a tab manager
	/// of their own, which its tab checkboxes switch), each with its grid under a draggable panel
	/// (the story grid holding the heroes' grid and the comics' grid, whose first child is its
	/// header), the comic's info with its Play button, the anchor of the info card it copies (shown
	/// by the panel as it wakes), and the entries' templates: each with its data, radio checkbox,
	/// drag contents, the button message the screen aims at itself, its lock and its art. The Back
	/// button returns to the play menu.
	/// </summary>
	private static UIPanelController EncyclopediaPanel(GameObject menu, GameObject templates)
	{
		UIPanelController panel = BlankPanel(menu, "EncyclopediaPanel");
		GameObject go = panel.gameObject;
		Message(Child(go, "BackButton"), menu, "Back");
		GameObject tabPanels = Child(go, "TabPanels");
		UIPanelManager tabs = tabPanels.AddComponent<UIPanelManager>();
		tabs.panels = new[] { "Enemy", "Card", "Story" }.Select(name => Child(tabPanels, name).AddComponent<UIPanelController>()).ToArray();
		GameObject strip = Child(go, "Tabs");
		UITabControl control = strip.AddComponent<UITabControl>();
		control.panelManager = tabs;
		control.tabs = tabs.panels.Select((p, i) => new UITabControl.TabLink { panelName = p.name, checkbox = TabCheckbox(strip, p.name + "Tab", i == 0) }).ToArray();
		Func<int, UIGrid> grid = i =>
		{
			GameObject drag = Child(tabs.panels[i].gameObject, "Drag");
			drag.AddComponent<UIDraggablePanel>();
			return Child(drag, "Grid").AddComponent<UIGrid>();
		};

		PanelEncyclopediaController screen = go.AddComponent<PanelEncyclopediaController>();
		screen.tabControl = control;
		screen.enemyGrid = grid(0);
		screen.cardGrid = grid(1);
		screen.storyGrid = grid(2);
		Child(screen.storyGrid.gameObject, "Heroes").AddComponent<UIGrid>();
		GameObject comics = Child(screen.storyGrid.gameObject, "Comics");
		comics.AddComponent<UIGrid>();
		Child(comics, "Header").AddComponent<UILabel>();
		screen.comicsInfo = Child(go, "ComicsInfo");
		screen.comicsInfo.AddComponent<UITweenContainer>();
		Child(screen.comicsInfo, "ComicsIcon").AddComponent<UISprite>();
		Child(screen.comicsInfo, "StoryLabel").AddComponent<UILabel>();
		Message(Child(screen.comicsInfo, "PlayButton"), go, "StartComics");
		screen.infoCardPos = Child(go, "InfoCardPos").transform;
		screen.infoCardPrefab = InfoCard(templates, "EncyclopediaInfoCard", false).gameObject;

		screen.ItemEncyclopedia = EncyclopediaEntry(templates, "ItemEncyclopedia", "TapElement");
		GameObject field = Child(screen.ItemEncyclopedia, "IconTextField");
		field.AddComponent<IconTextFieldController>();
		screen.ItemEncyclopedia.GetComponent<ItemEncyclopediaData>().iconCharacter = Child(field, "IconCharacter").AddComponent<UISprite>();
		screen.ItemEncyclopediaHero = EncyclopediaEntry(templates, "ItemEncyclopediaHero", "TapElementStoryHero");
		screen.ItemEncyclopediaHero.GetComponent<ItemEncyclopediaData>().iconCharacter = Child(screen.ItemEncyclopediaHero, "HeroIcon").AddComponent<UISprite>();
		screen.ItemEncyclopediaComics = EncyclopediaEntry(templates, "ItemEncyclopediaComics", "TapElementStoryComics");
		Child(screen.ItemEncyclopediaComics, "Icon").AddComponent<UISprite>();
		Child(screen.ItemEncyclopediaComics, "Label").AddComponent<UILabel>();
		return panel;
	}

	/// <summary>
	/// An encyclopedia entry's template: its data, its radio checkbox (unchecked: the screen checks
	/// the first), drag contents, button message (aimed by the screen) and lock icon.
	/// </summary>
	private static GameObject EncyclopediaEntry(GameObject templates, string name, string functionName)
	{
		GameObject item = Child(templates, name);
		ItemEncyclopediaData data = item.AddComponent<ItemEncyclopediaData>();
		data.check = item.AddComponent<UICheckbox>();
		data.check.startsChecked = false;
		data.check.checkSprite = Child(item, "Check").AddComponent<UISprite>();
		item.AddComponent<UIDragPanelContents>();
		Message(item, null, functionName);
		data.bm = item.GetComponent<UIButtonMessage>();
		data.iconLock = Child(item, "Lock").AddComponent<UISprite>();
		return item;
	}
}
