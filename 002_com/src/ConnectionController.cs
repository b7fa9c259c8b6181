using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.level;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using com.fenbenix.td.utils.xml;
using com.fenbenix.td.resource;
using com.fenbenix.td.transaction;
using UnityEngine;

/// <summary>
/// The start: creates the objects the first scene holds, with the values that scene gives them,
/// then boots: login, static resources, localization, the empty profile, the saved profile, the menu.
/// It stays loaded and, on each loaded level, creates the objects that level's code needs.
/// </summary>
public partial class ConnectionController : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// The settings object whose name makes TransactionManager offline.
	/// </summary>
	public const string OFFLINE_SETTINGS = "Offline";

	/// <summary>
	/// The settings object that routes every action to the server worker.
	/// </summary>
	public const string ONLINE_SETTINGS = "Online";

	/// <summary>
	/// The settings the next start builds: OFFLINE_SETTINGS (every action to the Mock worker, the
	/// offline sync actions to the server worker) or ONLINE_SETTINGS (every action to the server worker).
	/// </summary>
	public static string Settings = OFFLINE_SETTINGS;

	/// <summary>
	/// The worker that reaches the game's server; its address is a preferences key ("serverAddress")
	/// or the address itself.
	/// </summary>
	public static WorkerSettings ServerWorker = new WorkerSettings { name = "Server", type = WorkerTypes.Mock, address = "serverAddress", requestFormat = FormatTypes.Json };

	/// <summary>
	/// Where the preferences file and the static data lie under Resources.
	/// </summary>
	public const string XML_PATH = "TextResources/XML/";

	/// <summary>
	/// The static data the first scene's ResourceManager loads, each name a file under XML_PATH.
	/// </summary>
	public static readonly string[][] RESOURCES =
	{
		new[] { "levels", "Levels" }, new[] { "talents", "Talents" }, new[] { "achieves", "Achieves" },
		new[] { "cards", "Cards" }, new[] { "shop", "Shop" }, new[] { "random", "Random" },
		new[] { "random_groups", "RandomGroups" }, new[] { "randomlevels", "RandomLevels" },
		new[] { "hints", "Hints" }, new[] { "tutorial", "Tutorial" }, new[] { "story", "EncyclopediaStorySL" },
		new[] { "credits", "Credits" }, new[] { "damagetypes", "DamageTypes" },
		new[] { "creeps", "GameEntity" }, new[] { "primes", "GameEntity" }, new[] { "mapObjects", "GameEntity" },
		new[] { "magic", "GameEntity" }, new[] { "magic_shooters", "GameEntity" }, new[] { "enchants", "GameEntity" },
		new[] { "towers", "GameEntity" }, new[] { "shooters", "GameEntity" },
	};

	/// <summary>
	/// True once the menu is entered with the profile loaded.
	/// </summary>
	public bool IsBooted { get; private set; }

	/// <summary>
	/// The error that stopped the boot, if one did.
	/// </summary>
	public Exception BootError { get; private set; }

	void Awake()
	{
		DontDestroyOnLoad(gameObject);

		Create<GlobalPreferences>("GlobalPreferences", p =>
		{
			p.preferencesFile = (TextAsset)Resources.Load(XML_PATH + "preferences", typeof(TextAsset));
			p.doNotDestroy = true;
		});

		var cameraObject = new GameObject("Main Camera");
		cameraObject.tag = "MainCamera";
		cameraObject.AddComponent<Camera>();
		DontDestroyOnLoad(cameraObject);

		var settingsObject = new GameObject(Settings);
		DontDestroyOnLoad(settingsObject);
		var settings = settingsObject.AddComponent<TransactionManagerSettings>();
		settings.workers = new[] { new WorkerSettings { name = "Mock", type = WorkerTypes.Mock, address = "", requestFormat = FormatTypes.Object }, ServerWorker };
		settings.route = Array.ConvertAll(new[] { ServerActionTypes.OfflineLogin, ServerActionTypes.OfflineGetProfile, ServerActionTypes.OfflinePing, ServerActionTypes.Sync },
			type => new RouteSettings { actionType = type, workerName = ServerWorker.name });
		settings.defaultWorker = Settings == OFFLINE_SETTINGS ? "Mock" : ServerWorker.name;

		Create<MockServer>("MockServer", null);
		Create<TransactionManager>("TransactionManager", t => { t.settings = settings; t.doNotDestroy = true; });
		Create<LocalizationExt>("Localization", null);
		Create<ResourceManager>("ResourceManager", r =>
		{
			r.doNotDestroy = true;
			r.defaultAvatarMaterial = new Material(Shader.Find("Diffuse"));
			r.resourceSettings = Array.ConvertAll(RESOURCES, s => new ResourceSetting
			{
				resourceName = s[0],
				resourceType = (ResourceTypes)Enum.Parse(typeof(ResourceTypes), s[1]),
			});
		});
		Create<ProfileManager>("ProfileManager", p => p.doNotDestroy = true);
		Create<LevelManager>("LevelManager", l => l.doNotDestroy = true);
		Create<Library>(Constants.LIBRARY_NAME, l =>
		{
			l.doNotDestroy = true;
			l.voiceNTowerIdle = l.voiceNTowerCombat = l.voiceNTowerIdleEnglish = l.voiceNTowerCombatEnglish = new LibrarySound[0];
		});
		Create<SyncManager>("SyncManager", s => { s.doNotDestroy = true; s.enabled = false; });
		Create<UILoadScreen>("UILoadScreen", u =>
		{
			u.doNotDestroy = true;
			u.loadBG = Child(u.gameObject, "LoadBG");
			u.loadBar = Child(u.gameObject, "LoadBar");
			// The loader finds its progress bar by name, with its label, and its tool tip among its children.
			GameObject progressBar = Child(u.loadBar, "LoaderPB");
			progressBar.AddComponent<UISlider>();
			Child(progressBar, "Label").AddComponent<UILabel>();
			Child(u.loadBar, "ToolTip").AddComponent<UILabel>();
			u.loadPanelController = u.loadBar.AddComponent<LoaderPanelController>();
		});
		CreateFirstSceneServices();
	}

	/// <summary>
	/// The first scene's services with their defaults: GameCenterManager, which signs the local
	/// player in and fetches the friends (off the iPhone its proxy answers a fake player and three
	/// fake friends), MemoryManager, which refreshes the memory figures on each loaded level (its
	/// labels and object list are off by default), and the debug console LogPanel with its command
	/// field, which takes the logger's lines as it starts.
	/// </summary>
	private static void CreateFirstSceneServices()
	{
		Create<GameCenterManager>("GameCenterManager", null);
		Create<MemoryManager>("MemoryManager", null);
		Create<LogPanel>("LogPanel", null);
	}

	/// <summary>
	/// The menu scene's managers: the tutorial, the dialogs (with placeholder prefabs for the
	/// message, trade and settings boxes, as the prefabs are absent art), the wait message and the
	/// audio, which then stays loaded.
	/// </summary>
	private void CreateMenuScene()
	{
		if (AudioManager.Instance == null)
		{
			SceneObject<AudioManager>("AudioManager", a =>
			{
				a.doNotDestroy = true;
				a.gameThemeList = MusicThemes();
				// The sound emitters' prefab is absent art: a placeholder emitter, kept as the template.
				var templates = Child(a.gameObject, "Prefabs");
				templates.SetActive(false);
				GameObject sound = Child(templates, "SoundObject");
				sound.AddComponent<AudioSource>();
				sound.AddComponent<BaseSoundMediator>();
				Library.instance.othersPrefabs["SoundObject"] = sound;
			});
		}
		CreateTutorialPrefab();
		SceneObject<TutorialManager>("TutorialManager", null);
		SceneObject<WaitMessageManager>("WaitMessageManager", null);
		CreateMessageBoxes(true);
		CreateScreenResolutionManager();
		CreateHintManager();
		GUISoundPlaceholders();
		MapSoundPlaceholders();
		CreateCreditsPanel();
		CreateMenuInitPanel();
	}

	/// <summary>
	/// The menu's screens as the menu scene holds them, handed from builder to builder: the two
	/// panel managers with the panels each builder adds, the menu's UI camera and its card popup.
	/// </summary>
	private class MenuScreens
	{
		/// <summary>"GUICamera": the menu's UI camera, over the menus (CardSelector and the tutorial find it by name).</summary>
		public GameObject Camera;
		/// <summary>"GUICamera/InfoCardPrefab": the card popup the collection and the forge find by name.</summary>
		public InfoCardController InfoCard;
		/// <summary>"01_MainMenu": the play menu, the credits, the map and the screens that replace it.</summary>
		public UIPanelManager Main;
		/// <summary>"SecondaryMenu": the panels that open over the map.</summary>
		public UIPanelManager Secondary;
		/// <summary>The map on the level select panel, which the level info moves.</summary>
		public LevelSelectMap Map;
		/// <summary>The level info of the secondary menu's "LevelInfoPanel", which the leaderboard's map tab reads.</summary>
		public LevelInfoController LevelInfo;
		public readonly List<UIPanelController> MainPanels = new List<UIPanelController>();
		public readonly List<UIPanelController> SecondaryPanels = new List<UIPanelController>();
	}

	/// <summary>
	/// The rest of the main menu "01_MainMenu" that the credits made, under the menu's UI camera
	/// "GUICamera" with its card popup: the secondary menu (empty at start) with the panels that
	/// open over the map, the main menu's other panels, the title over the menu, and the menu's
	/// root with MenuInitPanel, which picks the menu's first panel from the panel the game saved
	/// (LevelManager.SavePanelState) before the menus start, and NGUI's UIRoot, whose scale the
	/// forge's fuse animation reads. The menu's own cursor goes with it.
	/// </summary>
	private static void CreateMenuInitPanel()
	{
		GameObject menu = GameObject.Find("01_MainMenu");
		var screens = new MenuScreens { Main = menu.GetComponent<UIPanelManager>(), Camera = MenuCamera() };
		screens.InfoCard = InfoCard(screens.Camera, "InfoCardPrefab", true);
		var secondaryObject = new GameObject("SecondaryMenu");
		secondaryObject.SetActive(false);
		screens.Secondary = secondaryObject.AddComponent<UIPanelManager>();

		LevelMapScreens(screens, menu, secondaryObject);
		CollectionScreens(screens, secondaryObject);
		ForgeScreens(screens, secondaryObject);
		ProgressScreens(screens, menu, secondaryObject);
		PlayMenuScreens(screens, menu);

		screens.Main.panels = screens.Main.panels.Concat(screens.MainPanels).ToArray();
		screens.Secondary.panels = screens.SecondaryPanels.ToArray();
		secondaryObject.SetActive(true);

		MenuTitle(Child(menu, "Title"), screens.Main);
		SceneObject<MenuInitPanel>("UI Root", m =>
		{
			m.gameObject.AddComponent<UIRoot>();
			m.mainMenu = screens.Main;
			m.secondaryMenu = screens.Secondary;
			screens.Camera.transform.parent = m.transform;
			menu.transform.parent = secondaryObject.transform.parent = screens.Camera.transform;
		});
		CreateMouseCursor(screens.Camera.GetComponent<Camera>());
	}

	/// <summary>
	/// The menu's UI camera "GUICamera": an orthographic camera on the GUI layer, a unit a pixel,
	/// that draws the menus, the dialogs of the menu's MessageBoxManager and the drawn mouse cursor,
	/// and its UICamera, through which a slider reads where it is pressed.
	/// </summary>
	private static GameObject MenuCamera()
	{
		Camera camera = GUICamera(new GameObject("GUICamera"), 2f);
		camera.gameObject.AddComponent<UICamera>().eventReceiverMask = 1 << GUI_LAYER;
		MessageBoxManager.Instance.transform.parent = camera.transform;
		return camera.gameObject;
	}

	/// <summary>
	/// A UI camera on the object as an NGUI scene has it: orthographic, a unit a pixel, seeing far
	/// before and behind it, drawing only the GUI layer over the scene at the given depth.
	/// </summary>
	private static Camera GUICamera(GameObject go, float depth)
	{
		Camera camera = go.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = Screen.height / 2f;
		camera.nearClipPlane = -1000f;
		camera.farClipPlane = 1000f;
		camera.depth = depth;
		camera.clearFlags = CameraClearFlags.Depth;
		camera.cullingMask = 1 << GUI_LAYER;
		return camera;
	}

	/// <summary>
	/// A card popup: its card and creep art and each of its widgets (placeholders), and the
	/// collect and disappear tweens that take the card off; it wakes with its fields set. One
	/// that hides on start hides as it wakes; one shown by its panel as that panel wakes must not.
	/// </summary>
	private static InfoCardController InfoCard(GameObject parent, string name, bool hideOnStart)
	{
		GameObject info = Child(parent, name);
		info.SetActive(false);
		InfoCardController card = info.AddComponent<InfoCardController>();
		card.hideOnStart = hideOnStart;
		card.cardSprite = AtlasSprite(info, "CardSprite");
		card.creepSprite = AtlasSprite(info, "CreepSprite");
		Placeholders(card);
		CardTween(card.collectTween, card.cardPanel);
		CardTween(card.disappearTween, card.cardPanel);
		info.SetActive(true);
		return card;
	}

	/// <summary>
	/// The map's buttons to the panels that open over it ("CollectionButton", "ShopButton",
	/// "ForgeButton", "TalentButton"), each opening its panel of the secondary menu.
	/// </summary>
	private static GameObject MapButtons(GameObject levelSelect, UIPanelManager secondary)
	{
		GameObject buttons = Child(levelSelect, "Buttons");
		foreach (string[] button in new[] { new[] { "CollectionButton", "CollectionPanel" }, new[] { "ShopButton", "ShopPanel" }, new[] { "ForgeButton", "ForgePanel" }, new[] { "TalentButton", "TalentsPanel" } })
		{
			ChangePanelButton(buttons, button[0], secondary, button[1], null);
		}
		return buttons;
	}

	/// <summary>
	/// A button that opens a panel of the given menu (and the panel Back returns to, if any).
	/// </summary>
	private static UIButtonChangePanel ChangePanelButton(GameObject parent, string name, UIPanelManager manager, string panelName, string backPanelName)
	{
		GameObject button = Child(parent, name);
		button.AddComponent<BoxCollider>();
		UIButtonChangePanel change = button.AddComponent<UIButtonChangePanel>();
		change.manager = manager;
		change.panelName = panelName;
		change.backPanelName = backPanelName;
		return change;
	}

	/// <summary>
	/// A blank menu panel that sleeps until shown.
	/// </summary>
	private static UIPanelController BlankPanel(GameObject menu, string name)
	{
		GameObject panel = Child(menu, name);
		panel.SetActive(false);
		UIPanelController controller = panel.AddComponent<UIPanelController>();
		controller.deactivateOnDismiss = true;
		return controller;
	}

	/// <summary>
	/// The menu's title: its label, glow and the two decorations TitleController finds by name and
	/// spaces around the text, which names the menu's current panel.
	/// </summary>
	private static void MenuTitle(GameObject title, UIPanelManager manager)
	{
		Child(title, "Label").AddComponent<UILabel>();
		Child(title, "Glow").AddComponent<UISlicedSprite>();
		Child(title, "LeftDecor").AddComponent<UISprite>();
		Child(title, "RightDecor").AddComponent<UISprite>();
		title.AddComponent<TitleController>().panelManager = manager;
	}

	/// <summary>
	/// The drawn mouse cursor "MouseCursor" (which the console hides in free-camera mode) on the
	/// GUI layer: UICursor moves it to the mouse as seen by the UI camera (the HUD's or the
	/// menu's) and shows the sprite MouseCursorController
	/// picks by what the mouse is over, from the cursor atlas (absent art: a placeholder).
	/// </summary>
	private static void CreateMouseCursor(Camera uiCamera)
	{
		var cursor = new GameObject("MouseCursor");
		cursor.SetActive(false);
		cursor.transform.parent = uiCamera.transform.parent;
		UIAtlas atlas = cursor.AddComponent<UIAtlas>();
		Child(cursor, "Sprite").AddComponent<UISprite>().atlas = atlas;
		cursor.AddComponent<UICursor>().uiCamera = uiCamera;
		cursor.AddComponent<MouseCursorController>().atlas = atlas;
		NGUITools.SetLayer(cursor, GUI_LAYER);
		cursor.SetActive(true);
	}

	/// <summary>
	/// The main menu's panel manager "01_MainMenu", which the settings dialog's Credits button
	/// finds by name to switch to "CreditsPanel" with "PlayMenuPanel" to go back to: the play menu
	/// (shown first) and the credits, asleep until shown. The credits scroll their
	/// container of sections, each from the section template (its title label, and the name label
	/// template it adds a copy of for each member); their back button sends its click to the
	/// manager's Back. The templates lie under an inactive holder, so they never wake.
	/// </summary>
	private static void CreateCreditsPanel()
	{
		var templates = new GameObject("CreditsPrefabs");
		templates.SetActive(false);
		GameObject section = Child(templates, "CreditsSection");
		CreditSectionController sectionController = section.AddComponent<CreditSectionController>();
		sectionController.sectionLabel = Child(section, "Title").AddComponent<UILabel>();
		sectionController.NameLabelPrefab = Child(templates, "NameLabel");
		sectionController.NameLabelPrefab.AddComponent<UILabel>();

		var menu = new GameObject("01_MainMenu");
		menu.SetActive(false);
		UIPanelManager manager = menu.AddComponent<UIPanelManager>();
		UIPanelController play = PlayMenuPanel(menu);
		GameObject credits = Child(menu, "CreditsPanel");
		UIPanelController creditsPanel = credits.AddComponent<UIPanelController>();
		creditsPanel.deactivateOnDismiss = true;
		CreditsViewController view = credits.AddComponent<CreditsViewController>();
		view.panelController = creditsPanel;
		view.SectionPrefab = section;
		view.container = Child(credits, "Container").AddComponent<UIPanel>();
		view.backButton = Child(credits, "BackButton");
		Message(view.backButton, menu, "Back");
		manager.panels = new[] { play, creditsPanel };
		menu.SetActive(true);
	}

	/// <summary>
	/// The tutorial's overlay, which TutorialManager finds by name in its Awake (so it must be active
	/// then), hides during the forge animations and measures its targets against: a placeholder
	/// object, as its mask and hint art are absent.
	/// </summary>
	private static void CreateTutorialPrefab()
	{
		new GameObject("TutorialPrefab");
	}

	/// <summary>
	/// The music settings: a theme and an ambient clip (placeholders, as sounds are absent art) for
	/// the main menu, the level selection, the credits and each level, keyed as StartMusic looks them up.
	/// </summary>
	private static GameMusicLib[] MusicThemes()
	{
		var keys = new System.Collections.Generic.List<string> { "Main_menu", "LevelSelect_menu", "Credits_menu" };
		keys.AddRange(System.Linq.Enumerable.Select(ResourceManager.Instance.Levels.levels, l => l.key));
		return keys.ConvertAll(key => new GameMusicLib
		{
			levelKey = key,
			musicTheme = new AudioClip { name = key + "_music" },
			ambient = new AudioClip { name = key + "_ambient" },
		}).ToArray();
	}

	/// <summary>
	/// A message box template under the inactive holder (so it never wakes): the labels, sprites
	/// and panel it lays out, and its tint and three buttons named as the results they give.
	/// </summary>
	private static GameObject MessageBoxPrefab<T>(GameObject holder, string name) where T : MessageBoxController
	{
		GameObject box = Child(holder, name);
		T controller = box.AddComponent<T>();
		controller.captionLabel = Child(box, "Caption").AddComponent<UILabel>();
		controller.messageLabel = Child(box, "Message").AddComponent<UILabel>();
		controller.captionBg = Child(box, "CaptionBg").AddComponent<UISlicedSprite>();
		controller.panelBg = Child(box, "PanelBg").AddComponent<UISlicedSprite>();
		controller.buttonPanel = Child(box, "Buttons").AddComponent<UIPanel>();
		controller.tint = Button(box, "Tint");
		controller.buttonLeft = Button(controller.buttonPanel.gameObject, "ButtonLeft");
		controller.buttonCenter = Button(controller.buttonPanel.gameObject, "ButtonCenter");
		controller.buttonRight = Button(controller.buttonPanel.gameObject, "ButtonRight");
		return box;
	}

	private static UIButtonController Button(GameObject parent, string name)
	{
		GameObject button = Child(parent, name);
		Child(button, "Background").AddComponent<UISlicedSprite>();
		Child(button, "Label").AddComponent<UILabel>();
		return button.AddComponent<UIButtonController>();
	}

	/// <summary>
	/// The settings dialog template: the children its code finds by name, each slider and button
	/// sending its message to the dialog.
	/// </summary>
	private static GameObject SettingsPrefab(GameObject holder)
	{
		GameObject dialog = Child(holder, "Settings");
		dialog.AddComponent<SettingsMessageBoxController>();
		foreach (string name in new[] { "Bg", "CreditsButton", "ResetButton", "ExitButton", "RestartButton", "ContinueButton", "CloseBtn", "MusicIco", "VolumeIco", "VoiceIco" })
		{
			UIButtonMessage message = Child(dialog, name).AddComponent<UIButtonMessage>();
			message.target = dialog;
			message.functionName = name == "CloseBtn" ? "Close" : "ButtonClickHandler";
		}
		foreach (string name in new[] { "Music", "Volume", "Voice" })
		{
			Child(dialog, "Line" + name).AddComponent<UISprite>().enabled = false;
			UISlider slider = Child(dialog, "Slider" + name).AddComponent<UISlider>();
			slider.eventReceiver = dialog;
			slider.functionName = "On" + name + "SliderChange";
		}
		SettingsControls(dialog);
		return dialog;
	}

	/// <summary>
	/// The rest of the settings dialog: its panel, the profile button, a collider on each button
	/// and slider thumb (the dialog turns them off while a question is asked over it), each slider's
	/// 200 long foreground and the collider along it that a press or drag reads, the full-screen
	/// checkbox with its label, and the resolution list with the checkbox opening it.
	/// </summary>
	private static void SettingsControls(GameObject dialog)
	{
		dialog.AddComponent<UIPanel>();
		UIButtonMessage profile = Child(dialog, "ProfileButton").AddComponent<UIButtonMessage>();
		profile.target = dialog;
		profile.functionName = "ButtonClickHandler";
		foreach (Transform child in dialog.transform)
		{
			if (child.GetComponent<UIButtonMessage>() != null)
			{
				child.gameObject.AddComponent<BoxCollider>();
			}
		}
		foreach (UISlider slider in dialog.GetComponentsInChildren<UISlider>(true))
		{
			slider.thumb = Child(slider.gameObject, "Thumb").transform;
			slider.thumb.gameObject.AddComponent<BoxCollider>();
			slider.foreground = Child(slider.gameObject, "Foreground").transform;
			slider.foreground.localPosition = new Vector3(-100f, 0f, 0f);
			slider.foreground.localScale = new Vector3(200f, 20f, 1f);
			slider.gameObject.AddComponent<BoxCollider>().size = new Vector3(200f, 20f, 0f);
		}
		GameObject fullscreen = SettingsCheckbox(dialog, "FullscreenButton", "ToggleFullscreen");
		Child(fullscreen, "FullscreenButtonLabel").AddComponent<UILabel>();
		GameObject resolution = SettingsCheckbox(dialog, "ResolutionButton", "OnToggleResolutionButton");
		resolution.AddComponent<UIPanel>();
		GameObject list = Child(dialog, "ResolutionPopup");
		Child(list, "Label").AddComponent<UILabel>();
		UIPopupListExt popup = list.AddComponent<UIPopupListExt>();
		popup.textLabel = list.GetComponentInChildren<UILabel>();
		popup.eventReceiver = dialog;
		popup.functionName = "ResolutionSelectChange";
	}

	private static GameObject SettingsCheckbox(GameObject dialog, string name, string functionName)
	{
		GameObject button = Child(dialog, name);
		Child(button, "Background").AddComponent<UISprite>();
		button.AddComponent<BoxCollider>();
		button.AddComponent<UIImageCheckbox>();
		UIButtonMessage message = button.AddComponent<UIButtonMessage>();
		message.target = dialog;
		message.functionName = functionName;
		return button;
	}

	/// <summary>
	/// The nickname dialog template: its accept button, the light bulb and the hint and input labels.
	/// </summary>
	private static GameObject LoginDialogPrefab(GameObject holder)
	{
		GameObject dialog = Child(holder, "LoginDialog");
		LoginDialogController login = dialog.AddComponent<LoginDialogController>();
		login.acceptButton = Button(dialog, "AcceptButton");
		login.lightbulbSprite = Child(dialog, "Lightbulb").AddComponent<UISprite>();
		login.hintLabel = Child(dialog, "Hint").AddComponent<UILabel>();
		login.inputLabel = Child(dialog, "Input").AddComponent<UILabel>();
		return dialog;
	}

	/// <summary>
	/// The sounds the menu's screens play on clicks, buys and cards, and the level's win and lose, are absent art: a short silent
	/// clip stands for each.
	/// </summary>
	private static void GUISoundPlaceholders()
	{
		foreach (string name in new[] { "Booster", "BuySFX", "Click_Arrow", "DialogWindow", "EvolutionSFX", "FlashCard", "MarkedObject", "MixCards", "OpenCard", "PrognosisNotice", "SellSFX", "SetOfCard", "fuse", "fuseEnd", "sfx_win", "sfx_lose" })
		{
			string clipName = name;
			Resources.Placeholders["Sounds/SFX/" + name] = () => new AudioClip { name = clipName, length = 0.1f };
		}
	}

	/// <summary>
	/// The flare the level map plays as a level point appears or is upgraded is absent art: a
	/// short silent clip stands for it.
	/// </summary>
	private static void MapSoundPlaceholders()
	{
		Resources.Placeholders["Sounds/SFX/flare_tower_shoot"] = () => new AudioClip { name = "flare_tower_shoot", length = 0.1f };
	}

	/// <summary>
	/// The menu's hint and unlock notices, over a hidden tint that blocks clicks while shown.
	/// </summary>
	private static void CreateHintManager()
	{
		SceneObject<HintManager>("HintManager", h =>
		{
			GameObject tint = Child(h.gameObject, "Tint");
			tint.AddComponent<BoxCollider>();
			tint.AddComponent<UITweenContainer>();
			h.tint = tint.AddComponent<UISprite>();
			HintPrefabs(h);
		});
	}

	/// <summary>
	/// The hint templates under an inactive holder: a dotted arrow (its dot and its big and small
	/// captions) and the unlock notice (its two labels and the OK button that closes it).
	/// </summary>
	private static void HintPrefabs(HintManager hints)
	{
		GameObject holder = Child(hints.gameObject, "Prefabs");
		holder.SetActive(false);
		hints.arrowPref = Child(holder, "Arrow");
		Child(hints.arrowPref, "dot").AddComponent<UISprite>();
		Child(hints.arrowPref, "BigText").AddComponent<UILabel>();
		Child(hints.arrowPref, "SmallText").AddComponent<UILabel>();
		hints.hintUnlockPref = Child(holder, "UnlockHint");
		Child(hints.hintUnlockPref, "Top_label").AddComponent<UILabel>();
		Child(hints.hintUnlockPref, "Bot_label").AddComponent<UILabel>();
		Message(Child(hints.hintUnlockPref, "OkBtn"), null, "CloseUnlockHint");
	}

	/// <summary>
	/// The screen-size manager the option menus use, kept loaded once made.
	/// </summary>
	private static void CreateScreenResolutionManager()
	{
		if (ScreenResolutionManager.Instance == null)
		{
			Create<ScreenResolutionManager>("ScreenResolutionManager", null);
		}
	}

	private static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>
	/// Adds a component on a new kept object with its fields set before Awake, as a scene does.
	/// </summary>
	private static T Create<T>(string name, Action<T> fields) where T : Component
	{
		T component = SceneObject<T>(name, fields);
		DontDestroyOnLoad(component.gameObject);
		return component;
	}

	/// <summary>
	/// Adds a component on a new object of the loaded scene with its fields set before Awake.
	/// </summary>
	private static T SceneObject<T>(string name, Action<T> fields) where T : Component
	{
		var go = new GameObject(name);
		go.SetActive(false);
		T component = go.AddComponent<T>();
		if (fields != null)
		{
			fields(component);
		}
		go.SetActive(true);
		return component;
	}

	/// <summary>
	/// Scenes are not written: the objects the code needs from the scene just loaded are made here.
	/// </summary>
	void OnLevelWasLoaded(int level)
	{
		LevelStatistic current = LevelManager.Instance != null ? LevelManager.Instance.CurrentLevel : null;
		if (Application.loadedLevelName == "MenuScene")
		{
			CreateMenuScene();
		}
		else if (Application.loadedLevelName == "HUDScene")
		{
			CreateHUDScene();
		}
		else if (current != null && Application.loadedLevelName == current.LevelSL.sceneName)
		{
			CreateLevelScene(current.LevelSL);
		}
		CreateComicsScene(Application.loadedLevelName);
	}

	/// <summary>
	/// A comics scene is one the game names as a comic: a level's intro or closing comic
	/// (LevelSL.introComicsName / comicsName), an encyclopedia comic (ComicsData.sceneName) or the
	/// first play's "ComicsIntro" (PlayMenuController). It holds the ComicsBook (so named, as
	/// LabelViewSizeList finds it) with its music (a placeholder clip) and its camera
	/// "MainCameraPrefab", which the music follows and which scales the book and its full-screen
	/// button to the screen; the button's tap skips (StopAnimation). Its pages are placeholders, as
	/// the comics art is absent: two pages of two blank frames, each frame a sprite that its tween
	/// container fades in, lasting a second (no voice). At its end the book shows its end panel,
	/// with the Replay and Next buttons.
	/// </summary>
	private static void CreateComicsScene(string sceneName)
	{
		ComicsData[] comics = ResourceManager.Instance.EncyclopediaStory.comics ?? new ComicsData[0];
		if (sceneName != "ComicsIntro" && !comics.Any(c => c.sceneName == sceneName)
			&& !ResourceManager.Instance.Levels.levels.Any(l => l.introComicsName == sceneName || l.comicsName == sceneName))
		{
			return;
		}
		var camera = new GameObject("MainCameraPrefab");
		camera.SetActive(false);
		camera.AddComponent<Camera>();
		GameObject bookObject = Child(camera, "ComicsBook");
		ComicsBook book = bookObject.AddComponent<ComicsBook>();
		book.musicBackground = new AudioClip { name = sceneName + "_music" };
		GameObject screenButton = Child(bookObject, "ScreenButton");
		Message(screenButton, bookObject, "StopAnimation");
		LabelViewSizeList sizes = camera.AddComponent<LabelViewSizeList>();
		sizes.targetScale = bookObject.transform;
		sizes.screenBtn = screenButton.transform;
		for (int page = 1; page <= 2; page++)
		{
			ComicsListController list = Child(bookObject, "List" + page).AddComponent<ComicsListController>();
			for (int frame = 1; frame <= 2; frame++)
			{
				GameObject image = Child(list.gameObject, "Frame" + frame);
				image.AddComponent<UISprite>();
				UITweenContainer tweens = image.AddComponent<UITweenContainer>();
				tweens.colorTweens = new[] { new UITweenContainer.TargetTweenColor { target = image, from = Color.clear, to = Color.white, duration = 0.5f } };
				list.frameList.Add(new ComicsFrameAnimation { frameTweenContainer = tweens, delay = 1f });
			}
			book.lists.Add(list);
		}
		GameObject end = Child(bookObject, "EndPanel");
		end.AddComponent<UISprite>();
		book.tweenContainer = end.AddComponent<UITweenContainer>();
		book.tweenContainer.alfaTweens = new[] { new UITweenContainer.TargetTweenColorAlfa { target = end, from = 0, to = 100, duration = 0.2f } };
		Message(Child(end, "ReplayButton"), bookObject, "Replay");
		Message(Child(end, "NextButton"), bookObject, "LoadNext");
		camera.SetActive(true);
	}

	/// <summary>
	/// The session's managers that the HUD scene holds, with its own tutorial (the menu's leaves
	/// with the menu), which shows the first play's session hints.
	/// </summary>
	private static void CreateHUDScene()
	{
		SceneObject<GlobalEventManager>("GlobalEventManager", null);
		SceneObject<GameManager>("GameManager", null);
		CreateHUD();
		CreateMouseCursor(GameObject.Find("HUD/GUICamera").GetComponent<Camera>());
		CreateMessageBoxes(false);
		CreateTutorialPrefab();
		SceneObject<TutorialManager>("TutorialManager", t => t.SessionHintsPanelPrefab = SessionHintsPrefab(t.gameObject));
	}

	/// <summary>
	/// The first play's session hints, which the tutorial adds under the HUD's "GUICamera": the
	/// template under an inactive holder, with the hints' left and right halves that it spreads by
	/// the deck's size (placeholders: the hints' art is absent).
	/// </summary>
	private static GameObject SessionHintsPrefab(GameObject tutorial)
	{
		GameObject holder = Child(tutorial, "Prefabs");
		holder.SetActive(false);
		GameObject hints = Child(holder, "SessionHints");
		SessionHintPanelController panel = hints.AddComponent<SessionHintPanelController>();
		panel.leftContainer = Child(hints, "LeftContainer");
		panel.rightContainer = Child(hints, "RightContainer");
		return hints;
	}

	/// <summary>
	/// A scene's MessageBoxManager with its prefabs: the message box, the trade dialog, the settings
	/// and, in the menu, the login dialog. The HUD scene holds its own (the menu's leave with the
	/// menu) for the session's settings and the reward card's trade dialog. They are on the GUI
	/// layer, so the scene's UI camera sees the dialogs (the menu's camera holds them).
	/// </summary>
	private static void CreateMessageBoxes(bool login)
	{
		var prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		SceneObject<MessageBoxManager>("MessageBoxManager", m =>
		{
			prefabs.transform.parent = m.transform;
			m.messageBoxPrefab = MessageBoxPrefab<MessageBoxController>(prefabs, "MessageBox");
			m.tradeDialogPrefab = MessageBoxPrefab<TradeDialogController>(prefabs, "TradeDialog");
			m.settingsPrefab = SettingsPrefab(prefabs);
			if (login)
				m.loginDialogPrefab = LoginDialogPrefab(prefabs);
			NGUITools.SetLayer(m.gameObject, GUI_LAYER);
		});
	}

	/// <summary>
	/// The HUD: SessionHUDController over a UIPanelManager whose panels stand at the indices it
	/// switches to (0 in play, 1 defeat, 2 victory, 5 loot, 6 failed; "PANEL_Empty" and
	/// "PANEL_InPlay" by name, the victory panel's reward cards by their panel's name), the start
	/// panel first with its Start button. The panels sleep until
	/// shown, so the waves panel wakes once the level scene's WavesManager is there; each part holds
	/// the widgets its controller finds by name (placeholders: the HUD's art is absent).
	/// </summary>
	private static void CreateHUD()
	{
		var hud = new GameObject("HUD");
		hud.SetActive(false);
		UIPanelManager manager = hud.AddComponent<UIPanelManager>();
		TowerMenu(Child(hud, "TowerUpgradePanel"));
		string[] names = { "PANEL_InPlay", "PANEL_Defeat", "PANEL_Victory", "PANEL_Start", "PANEL_Empty", "PANEL_Loot", "PANEL_Failed", "PANEL_Reward" };
		manager.panels = Array.ConvertAll(names, name =>
		{
			GameObject panel = Child(hud, name);
			panel.SetActive(false);
			UIPanelController controller = name == "PANEL_Victory" ? panel.AddComponent<EndGamePanelController>() : panel.AddComponent<UIPanelController>();
			controller.deactivateOnDismiss = true;
			// The panels slide in and out (a frame here) and the HUD relies on it: a switch asked
			// while one slides is dropped, as the play state None that follows Lose. The start
			// panel leaves at once, so the in-play one wakes before the waves start.
			if (name != "PANEL_Start")
			{
				controller.tweenContainer = panel.AddComponent<UITweenContainer>();
				controller.tweenContainer.alfaTweens = new[] { new UITweenContainer.TargetTweenColorAlfa { target = panel, duration = 0.1f } };
			}
			return controller;
		});
		manager.initPanelIndex = Array.IndexOf(names, "PANEL_Start");
		Message(Child(manager.panels[manager.initPanelIndex].gameObject, "StartButton"), hud, "StartGameButtonHandler");

		// The counters and controls stay on (the counters hear the session's first gold and lives);
		// the waves panel wakes with the in-play panel.
		InfoPanel(Child(hud, "InfoPanel"));
		ControlsPanel(Child(hud, "ControlsPanel"));
		LevelInfoPopup(hud);
		HUDCamera(hud);
		WavesPanel(Child(manager.panels[0].gameObject, "WavesPanel"));

		GameObject defeat = manager.panels[1].gameObject;
		defeat.AddComponent<SessionDefeatPanelController>().toolTipLabel = Child(defeat, "ToolTip").AddComponent<UILabel>();
		Message(Child(defeat, "ReplayButton"), defeat, "OnReplayClick");
		Message(Child(defeat, "ContinueButton"), defeat, "OnContinueClick");
		VictoryPanel((EndGamePanelController)manager.panels[2]);
		((EndGamePanelController)manager.panels[2]).rewardPanel = RewardPanel(manager.panels[7]);
		LootPanel(manager.panels[5], manager.panels[7].GetComponent<SessionRewardPanelController>());

		hud.AddComponent<SessionHUDController>();
		hud.SetActive(true);
	}

	/// <summary>
	/// The tower menu: the sell button (its price label and icon) and the upgrade button (its price,
	/// MAX label and x2/x4 badge), each with its collider, sending its click to the menu; the lock
	/// sprite over a boss level's sale, the splash and the show tween. The sound the menu plays as
	/// it opens is a silent placeholder.
	/// </summary>
	private static void TowerMenu(GameObject menu)
	{
		menu.AddComponent<UITweenContainer>();
		GameObject sell = Child(menu, "SellButton");
		Message(sell, menu, "SellTowerButtonHandler");
		Child(sell, "SellLabel").AddComponent<UILabel>();
		Child(sell, "Icon").AddComponent<UISprite>();
		GameObject upgrade = Child(menu, "UpgradeButton");
		Message(upgrade, menu, "UpgradeButtonHandler");
		foreach (string label in new[] { "UpgradeLabel", "MaxLabel" })
		{
			Child(upgrade, label).AddComponent<UILabel>();
		}
		Child(upgrade, "IconX2").AddComponent<UISprite>();
		Child(menu, "LockSprite").AddComponent<UISprite>();
		Child(Child(menu, "Splash"), "Tween").AddComponent<AutoTweener>();
		menu.AddComponent<SessionTowerMenuUIPanelController>();
		Resources.Placeholders["Sounds/SFX/Click_Back"] = () => new AudioClip { name = "Click_Back", length = 0.1f };
	}

	/// <summary>
	/// The project's "GUI" layer (Constants.GUI_LAYER), the one the HUD's UI camera sees; its number
	/// is a project setting, absent here: the first user layer.
	/// </summary>
	private const int GUI_LAYER = 8;

	/// <summary>
	/// The HUD's UI camera on its "GUICamera", as an NGUI scene has it: an orthographic camera over
	/// the HUD (a unit a pixel, seeing far before and behind it: a chosen card comes 50 forward, the
	/// level info 150) drawing only the GUI layer, which the HUD is put on, and its UICamera, through
	/// which the deck cards' hotkeys cast their rays.
	/// </summary>
	private static void HUDCamera(GameObject hud)
	{
		Camera camera = GUICamera(hud.transform.FindChild("GUICamera").gameObject, 1f);
		camera.gameObject.AddComponent<UICamera>().eventReceiverMask = 1 << GUI_LAYER;
		NGUITools.SetLayer(hud, GUI_LAYER);
	}

	/// <summary>
	/// The level-info popup that the controls' info button opens under the HUD's "GUICamera": its
	/// template (under an inactive holder) with the caption, goals and enemies widgets, the hint
	/// over the enemy icons, the Continue button that closes it, and the templates of an enemy
	/// icon and of a goal.
	/// </summary>
	private static void LevelInfoPopup(GameObject hud)
	{
		Child(hud, "GUICamera");
		GameObject holder = Child(hud, "LevelInfoPrefabs");
		holder.SetActive(false);
		GameObject popup = Child(holder, "SessionLevelInfo");
		SessionLevelInfoController info = popup.AddComponent<SessionLevelInfoController>();
		Func<string, UISlicedSprite> sliced = name => Child(popup, name).AddComponent<UISlicedSprite>();
		info.CaptionLabel = Child(popup, "Caption").AddComponent<UILabel>();
		info.CaptionBg = sliced("CaptionBg");
		info.AchieveLabel = Child(popup, "AchieveLabel").AddComponent<UILabel>();
		info.AchieveLine = sliced("AchieveLine");
		info.Tint = Child(popup, "Tint").AddComponent<UISprite>();
		info.Bg = sliced("Bg");
		info.EnemyWaveContainer = Child(popup, "EnemyWaveContainer").AddComponent<UIPanel>();
		info.EnemyWaveBg = sliced("EnemyWaveBg");
		info.hint = Child(popup, "Hint").transform;
		info.hintLabel = Child(info.hint.gameObject, "Label").AddComponent<UILabel>();
		info.hintBackground = Child(info.hint.gameObject, "Background").AddComponent<UISprite>();
		Message(Child(popup, "ContinueButton"), popup, "ContinueClickHandler");
		GameObject icon = Child(holder, "WaveIcon");
		icon.AddComponent<BoxCollider>();
		icon.AddComponent<WaveIconController>().sprite = Child(icon, "Sprite").AddComponent<UISprite>();
		info.WaveIconPrefab = icon;
		info.AchieveItemPrefab = AchieveItemPrefab(holder);
		hud.transform.FindChild("ControlsPanel").GetComponent<SessionControlsPanelController>().SessionLevelInfoPrefab = popup;
	}

	/// <summary>
	/// A goal's template: its icon, backgrounds, texts, level caption and the two reward slots.
	/// </summary>
	private static GameObject AchieveItemPrefab(GameObject holder)
	{
		GameObject item = Child(holder, "AchieveItem");
		AchieveItemController achieve = item.AddComponent<AchieveItemController>();
		foreach (var field in typeof(AchieveItemController).GetFields())
		{
			if (typeof(UIWidget).IsAssignableFrom(field.FieldType))
				field.SetValue(achieve, Child(item, field.Name).AddComponent(field.FieldType));
		}
		return item;
	}

	/// <summary>
	/// The victory panel: lives into stars on a bar, the gold, silver, experience and score
	/// counters, the level's two achievements, the friends' scores, and the Next and Replay buttons.
	/// </summary>
	private static void VictoryPanel(EndGamePanelController end)
	{
		GameObject panel = end.gameObject;
		Func<string, UILabel> label = name => Child(panel, name).AddComponent<UILabel>();
		Func<string, UISprite> sprite = name => Child(panel, name).AddComponent<UISprite>();
		end.hint = Child(panel, "Hint");
		end.hintTitle = Child(end.hint, "Title").AddComponent<UILabel>();
		end.hintDescription = Child(end.hint, "Description").AddComponent<UILabel>();
		end.achieve1 = AchieveButton(panel, "Achieve1");
		end.achieve2 = AchieveButton(panel, "Achieve2");
		end.primeLabel = label("PrimeLabel");
		end.healthLabel = label("HealthLabel");
		end.coinsLabel = label("CoinsLabel");
		end.expLabel = label("ExpLabel");
		end.scoreLabel = label("ScoreLabel");
		end.newHighScoreLabel = label("NewHighScoreLabel");
		end.lvlupLabel = label("LvlupLabel");
		end.friendVersusLabel = label("FriendVersusLabel");
		end.pbar = Child(panel, "ProgressBar").AddComponent<UISlider>();
		end.star1 = sprite("Star1");
		end.star2 = sprite("Star2");
		end.star3 = sprite("Star3");
		end.star1FX = end.star1.gameObject.AddComponent<UIFXComponent>();
		end.star2FX = end.star2.gameObject.AddComponent<UIFXComponent>();
		end.star3FX = end.star3.gameObject.AddComponent<UIFXComponent>();
		foreach (string friend in new[] { "Friend1", "Friend2", "FriendSingle" })
		{
			GameObject card = Child(panel, friend + "Sprite");
			typeof(EndGamePanelController).GetField(friend.ToLower()[0] + friend.Substring(1) + "Sprite").SetValue(end, card);
			foreach (string part in new[] { "Texture", "ScoreLabel", "PlaceLabel", "NameLabel", "MineSprite" })
			{
				var field = typeof(EndGamePanelController).GetField(friend.ToLower()[0] + friend.Substring(1) + part);
				field.SetValue(end, Child(card, part).AddComponent(field.FieldType));
			}
		}
		Message(Child(panel, "NextButton"), panel, "OnNextButton");
		Message(Child(panel, "ReplayButton"), panel, "OnReplayButton");
	}

	/// <summary>
	/// The reward cards: the panel shows each won card on its info card (its widgets placeholders).
	/// </summary>
	private static SessionRewardPanelController RewardPanel(UIPanelController panel)
	{
		// The panel hides and shows its card; the card first wakes in Show, so it must not hide itself then.
		InfoCardController card = InfoCard(panel.gameObject, "InfoCard", false);
		SessionRewardPanelController reward = panel.gameObject.AddComponent<SessionRewardPanelController>();
		reward.panel = panel;
		reward.infoCard = card;
		return reward;
	}

	/// <summary>
	/// The loot mini-game on the loot panel: its manager (on the panel, as SessionHUDController
	/// finds it) with the prefabs it copies (the cards folder: a panel over a grid whose tween
	/// container holds a position tween per card, ten, more than a loot rolls; the small card; the
	/// secret patch over each card; the slot's placeholder; the card's fly-off effect) under an
	/// inactive holder beside the panel, its button
	/// (label and icon), the chest in its own holder (hidden for a preorder), the info card a picked
	/// card shows on, the reward panel it goes on to, the session reward's panels with the labels
	/// it finds by name, and its other widgets as placeholders (the art is absent).
	/// </summary>
	private static void LootPanel(UIPanelController panel, SessionRewardPanelController rewardPanel)
	{
		GameObject go = panel.gameObject;
		// The panel wakes its whole tree as it shows: the templates lie beside it, on the HUD.
		GameObject holder = Child(go.transform.parent.gameObject, "LootPrefabs");
		holder.SetActive(false);
		LootMiniGameManager loot = go.AddComponent<LootMiniGameManager>();
		loot.pan = panel;
		loot.rewardPanel = rewardPanel;
		GameObject folder = Child(holder, "CardsFolder");
		folder.AddComponent<UIPanel>();
		GameObject grid = Child(folder, "Grid");
		grid.AddComponent<UIGrid>().cellWidth = 110f;
		grid.AddComponent<UITweenContainer>().vector3Tweens = Enumerable.Range(0, 10)
			.Select(i => new UITweenContainer.TargetTweenVector3 { type = UITweenContainer.TweenVector3Types.Position, duration = 0.2f }).ToArray();
		loot.CardsFolderPrefab = folder;
		GameObject card = Child(holder, "SmallInfoCard");
		MediumCardController medium = card.AddComponent<MediumCardController>();
		medium.cardSprite = AtlasSprite(card, "CardSprite");
		Placeholders(medium);
		loot.SmallInfoCardItemPrefab = card;
		GameObject patch = Child(holder, "SecretCardPatch");
		SecretCardPatchPrefabController secret = patch.AddComponent<SecretCardPatchPrefabController>();
		secret.block = Child(patch, "Block").transform;
		secret.block.gameObject.AddComponent<UIPanelAlpha>();
		secret.colliderBox = patch.AddComponent<BoxCollider>(); // the patch takes its own clicks
		Placeholders(secret);
		loot.SecretCardPatchPrefab = patch;
		loot.PlaceHolderPrefab = Child(holder, "PlaceHolder");
		Child(loot.PlaceHolderPrefab, "Sprite").AddComponent<UISlicedSprite>();
		loot.FxUsingCard = Child(holder, "FxUsingCard");
		loot.FxUsingCard.AddComponent<TweenPosition>().enabled = false;
		GameObject button = Child(go, "Button");
		button.AddComponent<BoxCollider>();
		Child(button, "Background").AddComponent<UISlicedSprite>();
		Child(button, "Label").AddComponent<UILabel>();
		loot._button = button.AddComponent<UIButtonWithImageController>();
		loot._buttonIcon = Child(button, "Icon").AddComponent<UISprite>();
		loot.chest = Child(Child(go, "Chest"), "ChestSprite").AddComponent<UISprite>();
		InfoCardController infoCard = InfoCard(go, "InfoCard", true);
		loot.infoCardController = infoCard;
		foreach (string target in new[] { "goldCardTarget", "expaCardTarget", "silverCardTarget", "limitCardTarget", "levelRewardPanel", "bonusRewardPanel", "playerSilverRewardPanel" })
		{
			typeof(LootMiniGameManager).GetField(target).SetValue(loot, Child(go, target).transform);
		}
		Child(loot.bonusRewardPanel.gameObject, "silver_Label").AddComponent<UILabel>();
		Child(loot.bonusRewardPanel.gameObject, "exp_Label").AddComponent<UILabel>();
		GameObject silver = Child(loot.playerSilverRewardPanel.gameObject, "silver_Label");
		silver.AddComponent<UILabel>().text = "0";
		silver.AddComponent<LabelGainingValue>();
		Child(loot.playerSilverRewardPanel.gameObject, "bg").AddComponent<UISlicedSprite>();
		Placeholders(loot);
	}

	/// <summary>
	/// The card shrinks away over a moment, as the scene's collect and disappear tweens take it off
	/// (an empty container would finish inside Play, before the info card listens for its end).
	/// </summary>
	private static void CardTween(UITweenContainer container, GameObject card)
	{
		container.vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3 { type = UITweenContainer.TweenVector3Types.Scale, target = card, duration = 0.3f, from = Vector3.one, to = Vector3.zero } };
	}

	/// <summary>
	/// A card art sprite: its sprite over a placeholder atlas, with no atlases of its own.
	/// </summary>
	private static AtlasArraySprite AtlasSprite(GameObject parent, string name)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<UISprite>().atlas = go.AddComponent<UIAtlas>();
		AtlasArraySprite sprite = go.AddComponent<AtlasArraySprite>();
		sprite._atlasArray = new UIAtlas[0];
		return sprite;
	}

	/// <summary>
	/// Each unset widget or object field of the component gets a child of its own (a button's
	/// sprites and labels too).
	/// </summary>
	private static void Placeholders(Component component)
	{
		foreach (var field in component.GetType().GetFields())
		{
			Type type = field.FieldType;
			bool widget = type.Assembly == typeof(UISprite).Assembly || typeof(UIControl).IsAssignableFrom(type) || type == typeof(UITweenContainer);
			if (field.GetValue(component) as UnityEngine.Object == null && !type.IsAbstract && type != typeof(Transform) && (type == typeof(GameObject) || widget && typeof(Component).IsAssignableFrom(type)))
			{
				GameObject part = Child(component.gameObject, field.Name);
				Component added = type == typeof(GameObject) ? null : part.AddComponent(type);
				field.SetValue(component, added == null ? (object)part : added);
				if (added is UIControl)
				{
					Placeholders(added);
				}
			}
		}
	}

	/// <summary>
	/// An achievement's button: its icon and background.
	/// </summary>
	private static UIButtonWithImageController AchieveButton(GameObject panel, string name)
	{
		GameObject button = Child(panel, name);
		UISprite background = Child(button, "Background").AddComponent<UISprite>();
		UIButtonWithImageController controller = button.AddComponent<UIButtonWithImageController>();
		controller.background = background;
		controller.image = Child(button, "Image").AddComponent<UISprite>();
		return controller;
	}

	/// <summary>
	/// A button that sends its click to the target's method.
	/// </summary>
	private static void Message(GameObject button, GameObject target, string functionName)
	{
		button.AddComponent<BoxCollider>();
		UIButtonMessage message = button.AddComponent<UIButtonMessage>();
		message.target = target;
		message.functionName = functionName;
	}

	/// <summary>
	/// The gold and lives counters with their glows.
	/// </summary>
	private static void InfoPanel(GameObject panel)
	{
		Child(panel, "PrimesLabel").AddComponent<UILabel>();
		Child(panel, "LivesLabel").AddComponent<UILabel>();
		Child(panel, "PrimeFX").AddComponent<UISprite>();
		Child(panel, "LiveFX").AddComponent<UISprite>();
		panel.AddComponent<SessionInfoPanelController>();
	}

	/// <summary>
	/// The waves caption, stage time and hint, and the call-next-wave button with its image and
	/// its bonus popup.
	/// </summary>
	private static void WavesPanel(GameObject panel)
	{
		GameObject button = Child(panel, "CallWaveButton");
		button.AddComponent<BoxCollider>();
		UISprite image = Child(button, "Image").AddComponent<UISprite>();
		button.AddComponent<UIImageButton>().target = image;
		GameObject bonus = Child(panel, "CallWaveBonus");
		bonus.AddComponent<IconTextFieldController>().label = Child(bonus, "Label").AddComponent<UILabel>();
		bonus.AddComponent<UITweenContainer>();
		SessionWavesInfoPanelController waves = panel.AddComponent<SessionWavesInfoPanelController>();
		waves.callWaveButton = button.AddComponent<UIButtonWithImageController>();
		waves.callWaveButton.image = image;
		waves.hintLabel = Child(panel, "HintLabel").AddComponent<UILabel>();
		waves.stageTimeLabel = Child(panel, "StageTimeLabel").AddComponent<UILabel>();
		waves.wavesLabel = Child(panel, "WavesLabel").AddComponent<UILabel>();
		WavesLines(waves);
	}

	/// <summary>
	/// The waves panel's two strips, each with the panel's hint label, which stands in their place
	/// between battles: the time line (a wave where its stage time puts it, 5 units a second, in a
	/// 300-unit view) and the queue (the waves in their order, in a 315-unit view with the spawn
	/// line in its middle; the first mode). Each has its own wave icon template under an inactive
	/// holder: the creep icon and its background, the blink (the time line plays a tween
	/// container, the queue an alpha tween) and its width (the time line reads its scale).
	/// </summary>
	private static void WavesLines(SessionWavesInfoPanelController waves)
	{
		GameObject holder = Child(waves.gameObject, "WaveIconPrefabs");
		holder.SetActive(false);
		Func<string, GameObject> icon = name =>
		{
			GameObject go = Child(holder, name);
			WaveIconController controller = go.AddComponent<WaveIconController>();
			controller.sprite = Child(go, "Sprite").AddComponent<UISprite>();
			controller.background = Child(go, "Background").AddComponent<UISprite>();
			controller.tween = go.AddComponent<TweenAlpha>();
			controller.tween.from = 0f;
			controller.tween.style = UITweener.Style.PingPong;
			controller.tween.enabled = false;
			controller.tweener = go.AddComponent<UITweenContainer>();
			controller.tweener.alfaTweens = new[] { new UITweenContainer.TargetTweenColorAlfa { target = controller.sprite.gameObject, duration = 0.25f, repeatCount = -4 } };
			controller.tweener.enabled = false;
			return go;
		};
		WavesTimeLine time = Child(waves.gameObject, "WavesTimeLine").AddComponent<WavesTimeLine>();
		time.hintLabel = waves.hintLabel;
		time.ViewWidth = 300f;
		time.waveIconPrefab = icon("TimeLineWaveIcon");
		time.waveIconPrefab.transform.localScale = new Vector3(63f, 63f, 1f);
		waves.wavesTimeLine = time;
		WavesQueueLine queue = Child(waves.gameObject, "WavesQueueLine").AddComponent<WavesQueueLine>();
		queue.hintLabel = waves.hintLabel;
		queue.spawnLine = Child(queue.gameObject, "SpawnLine").AddComponent<UISprite>();
		queue.viewWidth = 315f;
		queue.waveIconPrefab = icon("QueueWaveIcon");
		waves.wavesQueueLine = queue;
		// The early call's bonus popup fades out (an empty container would end inside Play, before
		// the button's image is hidden, which then never came back for the next call).
		GameObject bonus = waves.transform.FindChild("CallWaveBonus").gameObject;
		bonus.GetComponent<UITweenContainer>().alfaTweens = new[] { new UITweenContainer.TargetTweenColorAlfa { target = bonus, duration = 0.5f } };
	}

	/// <summary>
	/// The settings, level info, speed and pause check boxes; the pause button blinks by a tween.
	/// The settings button holds the InputController (its key input) that the controls turn off
	/// while the settings box is open.
	/// </summary>
	private static void ControlsPanel(GameObject panel)
	{
		foreach (string name in new[] { "SettingsButton", "InfoButton", "SpeedButton", "PauseButton" })
		{
			GameObject button = Child(panel, name);
			button.AddComponent<BoxCollider>();
			Child(button, "Background").AddComponent<UISprite>();
			button.AddComponent<UIImageCheckbox>().isChecked = false;
		}
		panel.transform.FindChild("SettingsButton").gameObject.AddComponent<InputController>();
		Child(panel.transform.FindChild("PauseButton").gameObject, "Blink").AddComponent<TweenAlpha>().enabled = false;
		panel.AddComponent<SessionControlsPanelController>();
	}

	/// <summary>
	/// A level scene: its camera, the map's tiles where the map data puts them (the finish tile
	/// takes lives), the map and waves managers, and the creeps' prefabs as blank placeholders.
	/// </summary>
	private static void CreateLevelScene(LevelSL levelSL)
	{
		Camera camera = SceneObject<Camera>("GameCamera", null);
		camera.gameObject.AddComponent<CameraManager>();
		Map<MapWaypointEntity> map = XMLMapLoader.LoadMapFile(levelSL.mapFile, true, true, levelSL.grindMap);
		CameraAnimations(camera, map);
		foreach (TileSL tile in map != null ? map.tiles : new TileSL[0])
		{
			GameObject go = new GameObject(tile.name);
			go.SetActive(false);
			go.transform.position = tile.pos.GetPosition();
			go.AddComponent<BoxCollider>();
			// The tile's mesh: its bounds are a tile (70 map units) wide, as the aiming shooters read them.
			GameObject mesh = Child(go, "Mesh");
			mesh.transform.localScale = new Vector3(70f, 1f, 70f);
			mesh.AddComponent<MeshRenderer>();
			ModifierComponent modifiers = go.AddComponent<ModifierComponent>();
			MapWaypointEntity waypoint = tile.tileType == TileTypes.Build ? go.AddComponent<FieldTileEntity>() : go.AddComponent<MapWaypointEntity>();
			waypoint.tileType = tile.tileType;
			go.SetActive(true);
			if (tile.tileType == TileTypes.Finish)
			{
				var lives = new ModifierField { modType = ModifierFieldTypes.Lives, modValue = -1, isApplyToDefault = false };
				lives.valueType.type = ModifierValueTypes.isRealValue;
				modifiers.ApplyModifier(new Modifier(new[] { lives }), true);
			}
		}
		ActivateTiles();
		SceneObject<MapManager>("MapManager", null);
		SceneObject<WavesManager>("WavesManager", null);
		CreateDeckBar();
		CreateNotifications();
		foreach (GameEntitySL creep in ResourceManager.Instance.Creeps.gameEntities)
		{
			string name = creep.name;
			Resources.Placeholders["Prefabs/Entities/Creeps/" + name] = () => CreepPrefab(name);
		}
		CreateTowerPlaceholders();
		CreateAbilityFXPlaceholders();
		CreateMagicPlaceholders();
		CreateEnchantPlaceholders();
	}

	/// <summary>
	/// The level camera's Animation, which the CameraManager plays the cutscenes' camera moves on:
	/// a clip for each cutscene of the map's dialogs, named as its cameraAnimation (absent art: a
	/// blank placeholder clip).
	/// </summary>
	private static void CameraAnimations(Camera camera, Map<MapWaypointEntity> map)
	{
		Animation animation = camera.gameObject.AddComponent<Animation>();
		foreach (DialogSL dialog in map != null ? map.dialogs : new DialogSL[0])
		{
			if (dialog.cutscene != null && !string.IsNullOrEmpty(dialog.cutscene.cameraAnimation))
			{
				animation.AddClip(new AnimationClip { name = dialog.cutscene.cameraAnimation }, dialog.cutscene.cameraAnimation);
			}
		}
	}

	/// <summary>
	/// The map's tiles active game entities, as the level's map has them once laid out: a spell
	/// cast at a tile (a mine) keeps it as its bullet's target (a bullet drops a target that is not
	/// active).
	/// </summary>
	private static void ActivateTiles()
	{
		foreach (MapWaypointEntity waypoint in UnityEngine.Object.FindObjectsOfType(typeof(MapWaypointEntity)))
		{
			waypoint.Activate();
		}
	}

	/// <summary>
	/// The HUD's deck bar (the "DeckPanel" the notifications find by name): a DeckPanelController
	/// over its two bars, towers and spells (with the enchants), each with its background, its
	/// "Cards" grid and the card prefab; and its info card. It wakes once the level's waves and
	/// camera, which the bars hear, are there, before the session loads, so it reads its prices.
	/// </summary>
	private static void CreateDeckBar()
	{
		GameObject panel = Child(Child(GameObject.Find("HUD"), "DeckAnchor"), "DeckPanel");
		panel.SetActive(false);
		Resources.Placeholders["Prefabs/GUI/Session/DeckCard"] = DeckCardPrefab;
		Resources.Placeholders["Prefabs/GUI/Session/PriceIncrese"] = PriceIncresePrefab;
		var card = (GameObject)Resources.Load("Prefabs/GUI/Session/DeckCard");
		foreach (CardCategories category in new[] { CardCategories.Tower, CardCategories.Magic })
		{
			GameObject deck = Child(panel, category + "Deck");
			deck.AddComponent<BoxCollider>();
			Child(deck, "Background").AddComponent<BoxCollider>();
			Child(deck, "Cards").AddComponent<UIGrid>().cellWidth = 57f;
			SessionDeckUIPanelController bar = deck.AddComponent<SessionDeckUIPanelController>();
			bar.cardsCategory = category;
			bar.deckCardPrefab = card;
		}
		GameObject info = Child(panel, "InfoCard");
		InfoCardController infoCard = info.AddComponent<InfoCardController>();
		infoCard.paramsPanel = Child(info, "Params");
		DeckPanelController controller = panel.AddComponent<DeckPanelController>();
		controller.deckCardPrefab = card;
		controller.infoCardController = infoCard;
		DeckBarLayout(panel, card);
		panel.SetActive(true);
	}

	/// <summary>
	/// The deck bar laid out as the HUD shows it to its UI camera: anchored at the screen's bottom,
	/// the towers' bar on the left and the spells' on the right, their cards in front of the bars'
	/// backgrounds; the bar and the card prefab on the GUI layer.
	/// </summary>
	private static void DeckBarLayout(GameObject panel, GameObject card)
	{
		panel.transform.parent.localPosition = new Vector3(0f, 45f - Screen.height / 2f, 0f);
		panel.transform.FindChild("TowerDeck").localPosition = new Vector3(-400f, 0f, 0f);
		panel.transform.FindChild("MagicDeck").localPosition = new Vector3(100f, 0f, 0f);
		foreach (string deck in new[] { "TowerDeck", "MagicDeck" })
		{
			panel.transform.FindChild(deck + "/Cards").localPosition = new Vector3(0f, 0f, -1f);
		}
		NGUITools.SetLayer(panel.transform.parent.gameObject, GUI_LAYER);
		NGUITools.SetLayer(card, GUI_LAYER);
	}

	/// <summary>
	/// A blank deck card: its collider, the check box it is selected by (the check sprite with its
	/// tween; a radio button that may be unchecked by hand), the hotkey's input, the widgets the
	/// card finds by name (icon, splash, locks, price with its icon, cooldown bar, blink, border,
	/// evolution blob, info button) and the price hint's prefab.
	/// </summary>
	private static UnityEngine.Object DeckCardPrefab()
	{
		var go = new GameObject("DeckCard");
		go.SetActive(false);
		go.AddComponent<BoxCollider>();
		UISprite check = Child(go, "Check").AddComponent<UISprite>();
		check.gameObject.AddComponent<TweenScale>().enabled = false;
		UICheckbox checkbox = go.AddComponent<UICheckbox>();
		checkbox.checkSprite = check;
		checkbox.startsChecked = false;
		checkbox.optionCanBeNone = true;
		foreach (string name in new[] { "CardSprite", "LockSprite", "LockUnlocked", "Blink", "Border", "EvolBlob" })
		{
			Child(go, name).AddComponent<UISprite>();
		}
		GameObject splash = Child(go, "Splash");
		splash.AddComponent<UISprite>();
		splash.AddComponent<UITweenContainer>().alfaTweens = new[] { new UITweenContainer.TargetTweenColorAlfa { target = splash, duration = 0.1f } };
		GameObject price = Child(go, "Price");
		IconTextFieldController priceField = price.AddComponent<IconTextFieldController>();
		priceField.label = Child(price, "Label").AddComponent<UILabel>();
		priceField.icon = Child(price, "Icon").AddComponent<UISprite>();
		Child(go, "CooldownBar").AddComponent<UIFilledSprite>();
		GameObject infoButton = Child(go, "InfoButton");
		infoButton.AddComponent<UISprite>();
		infoButton.AddComponent<BoxCollider>();
		go.AddComponent<InputController>();
		go.AddComponent<SessionDeckCardUIButton>().PriceIncresePref = (GameObject)Resources.Load("Prefabs/GUI/Session/PriceIncrese");
		return go;
	}

	/// <summary>
	/// The blank hint over a card whose price goes up or down: its label.
	/// </summary>
	private static UnityEngine.Object PriceIncresePrefab()
	{
		var go = new GameObject("PriceIncrese");
		go.SetActive(false);
		go.AddComponent<PriceIncreseController>().PriceLabel = Child(go, "PriceLabel").AddComponent<UILabel>();
		return go;
	}

	/// <summary>
	/// Every enchant's prefab as a blank placeholder: its modifier and ability components, the
	/// "EnchantIconSprite" child and the entity.
	/// </summary>
	private static void CreateEnchantPlaceholders()
	{
		foreach (GameEntitySL enchant in ResourceManager.Instance.Enchants.gameEntities)
		{
			Resources.Placeholders["Prefabs/Entities/Enchants/" + enchant.name] = () =>
			{
				var go = new GameObject("Enchant");
				go.SetActive(false);
				go.AddComponent<ModifierComponent>();
				go.AddComponent<AbilityComponent>();
				Child(go, "EnchantIconSprite").AddComponent<UISprite>();
				go.AddComponent<BaseEnchantEntity>();
				return go;
			};
		}
	}

	/// <summary>
	/// Every spell's prefab as a blank placeholder: a magic entity whose "Shooter" child fires one
	/// "magic_bullet" at the spell's target (its abilities, e.g. MagicSplash, act where it hits),
	/// unless MagicShooterKinds names another shooter kind.
	/// </summary>
	private static void CreateMagicPlaceholders()
	{
		foreach (GameEntitySL magic in ResourceManager.Instance.Magic.gameEntities)
		{
			string name = magic.name;
			Resources.Placeholders["Prefabs/Entities/Magics/" + name] = () => MagicPrefab(name);
		}
		Resources.Placeholders["Prefabs/Entities/Bullets/magic_bullet"] = () => BulletPrefab("magic_bullet");
	}

	/// <summary>
	/// A blank spell whose "Shooter" child is of its kind (a bullet shooter fires "magic_bullet").
	/// </summary>
	private static GameObject MagicPrefab(string name)
	{
		Type kind;
		if (!MagicShooterKinds.TryGetValue(name, out kind))
			kind = typeof(BaseMagicBulletShooter);
		var go = new GameObject("Magic");
		go.SetActive(false);
		go.AddComponent<ModifierComponent>();
		go.AddComponent<AbilityComponent>();
		go.AddComponent<BaseMagicEntity>();
		GameObject shooter = Child(go, "Shooter");
		shooter.AddComponent<ModifierComponent>();
		shooter.AddComponent<AbilityComponent>();
		BaseMagicBulletShooter bulletShooter = shooter.AddComponent(kind) as BaseMagicBulletShooter;
		if (null != bulletShooter)
			bulletShooter.bulletType = "magic_bullet";
		return go;
	}

	/// <summary>
	/// The shooter kind of each spell's prefab that is not a bullet shooter.
	/// </summary>
	private static readonly Dictionary<string, Type> MagicShooterKinds = new Dictionary<string, Type>
	{
		{ "Frost_magic", typeof(ZoneMagicShooter) },
	};

	/// <summary>
	/// What the towers, bullets and upgrades find in a level scene: the holders they look up by
	/// name, and their prefabs (absent art) as blank placeholders, registered for every tower and
	/// every bullet type its shooter and upgrades name.
	/// </summary>
	private static void CreateTowerPlaceholders()
	{
		foreach (string holder in new[] { "TowerIconsContainer", "_Bullets", "_Upgrades", "_Enchants" })
		{
			new GameObject(holder);
		}
		foreach (GameEntitySL tower in ResourceManager.Instance.Towers.gameEntities)
		{
			string name = tower.name;
			Resources.Placeholders["Prefabs/Entities/Towers/" + name] = () => TowerPrefab(name);
		}
		foreach (GameEntitySL shooter in ResourceManager.Instance.TowerShooters.gameEntities)
		{
			foreach (SettingSL setting in new[] { shooter.setting }.Concat(shooter.upgrades ?? new SettingSL[0]))
			{
				if (setting != null && !string.IsNullOrEmpty(setting.bulletType))
				{
					string bullet = setting.bulletType.ToLower();
					Resources.Placeholders["Prefabs/Entities/Bullets/" + bullet] = () => BulletPrefab(bullet);
				}
			}
		}
		Resources.Placeholders["Prefabs/Entities/Others/upgradeEntity"] = UpgradePrefab;
		Resources.Placeholders["Prefabs/Entities/Others/towerIcon"] = TowerIconPrefab;
		Resources.Placeholders["Prefabs/FX/placeholder_fx"] = () => new GameObject("placeholder_fx");
		foreach (string fx in new[] { "upgrade_apply_fx", "enchant_apply_fx", "chain_fx" })
		{
			Resources.Placeholders["Prefabs/FX/" + fx] = SessionFXPrefab;
		}
	}

	/// <summary>
	/// The effects the tower abilities name (absent art) as blank placeholders: the beam's line
	/// from the tower to its target.
	/// </summary>
	private static void CreateAbilityFXPlaceholders()
	{
		Resources.Placeholders["Prefabs/FX/beam_fx"] = () =>
		{
			var go = (GameObject)SessionFXPrefab();
			go.AddComponent<LineRenderer>();
			go.AddComponent<BeamLine>();
			return go;
		};
	}

	/// <summary>
	/// The beam's line has its two ends, as the art's has; Instantiate does not copy them, so
	/// each copy sets them on waking.
	/// </summary>
	private class BeamLine : MonoBehaviour
	{
		void Awake()
		{
			GetComponent<LineRenderer>().SetVertexCount(2);
		}
	}

	/// <summary>
	/// A blank session effect (upgrade, enchant): the entity the session's FX pool hands out.
	/// </summary>
	private static UnityEngine.Object SessionFXPrefab()
	{
		var go = new GameObject("FX");
		go.SetActive(false);
		go.AddComponent<GameEntity>();
		return go;
	}

	/// <summary>
	/// A blank tower: the trigger capsule that FireRange sizes (the shooter finds it up its parents
	/// and takes its triggers through a ProxyBehaivour), the tower entity with its modifier and
	/// ability components, its "Model" (a blank renderer whose material its upgrades swap and give
	/// back), its "icons_point" child where its icon shows, and its "Shooter" child, the tower's
	/// shooter kind (a bullet shooter unless TowerShooterKinds names another).
	/// </summary>
	private static UnityEngine.Object TowerPrefab(string name)
	{
		var go = new GameObject("Tower");
		go.SetActive(false);
		go.AddComponent<CapsuleCollider>().isTrigger = true;
		go.AddComponent<ModifierComponent>();
		go.AddComponent<AbilityComponent>();
		Child(go, "Model").AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Mobile/VertexLit Colored"));
		Child(go, "icons_point");
		go.AddComponent<BaseTowerEntity>();
		GameObject shooter = Child(go, "Shooter");
		shooter.AddComponent<ModifierComponent>();
		shooter.AddComponent<AbilityComponent>();
		Type kind;
		shooter.AddComponent(TowerShooterKinds.TryGetValue(name, out kind) ? kind : typeof(BulletShooter));
		if (kind == typeof(ConeShooter))
			Child(go, BoneNames.Bone_RotY); // the cone is aimed from its turning bone
		return go;
	}

	/// <summary>
	/// The shooter kind of each tower's prefab that is not a plain bullet shooter.
	/// </summary>
	private static readonly Dictionary<string, Type> TowerShooterKinds = new Dictionary<string, Type>
	{
		{ "Cone_tower", typeof(ConeShooter) }, { "Air_tower", typeof(InterceptorShooter) },
		{ "Fire_tower", typeof(BallisticShooter) }, { "Ray_tower", typeof(LinearShooter) }, { "Flare_tower", typeof(ZoneShooter) },
	};

	/// <summary>
	/// The bullets of the aiming shooters (interceptor, ballistic, linear), that fly to their point,
	/// and the spells' (a bullet with no speed reaches only a target that moves, not a tile).
	/// </summary>
	private static readonly string[] FlyingBullets = { "air_bullet", "fire_bullet", "ray_bullet", "magic_bullet" };

	/// <summary>
	/// A blank bullet that hits at once, or flies (FlyingBullets; ray_bullet, the linear shooter's,
	/// flies on past its first hit): its modifier and ability components and the entity.
	/// </summary>
	private static UnityEngine.Object BulletPrefab(string name)
	{
		var go = new GameObject("Bullet");
		go.SetActive(false);
		go.AddComponent<ModifierComponent>();
		go.AddComponent<AbilityComponent>();
		BaseBulletEntity entity = name == "ray_bullet" ? (BaseBulletEntity)go.AddComponent<MultiHitBulletEntity>() : go.AddComponent<OneHitBulletEntity>();
		if (FlyingBullets.Contains(name))
		{
			entity.defaultBulletSpeed = 2f; // the whole flight in half a second
			entity.defaultDistanceToHit = 10f;
		}
		return go;
	}

	/// <summary>
	/// The blank icon over an enchanted or upgraded tower, on the GUI layer: its panel and the
	/// "UpgradeSprite" that shows the tower's upgrade level.
	/// </summary>
	private static UnityEngine.Object TowerIconPrefab()
	{
		var go = new GameObject("towerIcon");
		go.SetActive(false);
		go.AddComponent<UIPanel>();
		Child(go, "UpgradeSprite").AddComponent<UISprite>();
		NGUITools.SetLayer(go, GUI_LAYER);
		return go;
	}

	/// <summary>
	/// A blank tower upgrade: its modifier and ability components and the entity.
	/// </summary>
	private static UnityEngine.Object UpgradePrefab()
	{
		var go = new GameObject("Upgrade");
		go.SetActive(false);
		go.AddComponent<ModifierComponent>();
		go.AddComponent<AbilityComponent>();
		go.AddComponent<BaseUpgradeEntity>();
		return go;
	}

	/// <summary>
	/// The entity kind of each creep's prefab that is not a plain creep: the demon portal.
	/// </summary>
	private static readonly Dictionary<string, Type> CreepEntityKinds = new Dictionary<string, Type>
	{
		{ "n_demon_portal", typeof(PortalEnemyEntity) },
	};

	/// <summary>
	/// A blank creep prefab: a collider, the modifier, ability and path-walking components and the
	/// creep entity (a plain creep unless CreepEntityKinds names another kind), with the children
	/// Model and PrimePoint that the creep looks up.
	/// </summary>
	private static GameObject CreepPrefab(string name)
	{
		Type entity;
		if (!CreepEntityKinds.TryGetValue(name, out entity))
			entity = typeof(BaseEnemyEntity);
		var go = new GameObject("Creep");
		go.SetActive(false);
		CreepModel(go);
		Child(go, "PrimePoint");
		go.AddComponent<CapsuleCollider>();
		go.AddComponent<ModifierComponent>();
		go.AddComponent<AbilityComponent>();
		// The creep turns toward each next tile as it walks.
		go.AddComponent<MoveByPathComponent>().rotationSmoothness = 10f;
		DeathAnimation(go);
		CreepHealthBar(go);
		go.AddComponent(entity);
		return go;
	}

	/// <summary>
	/// The creep's health bar: its component, whose prefab (a blank placeholder asset) holds the
	/// "GreenBar" over the "BlackBar", each a mesh the bar sizes; it shows for 2 seconds after a hit.
	/// </summary>
	private static void CreepHealthBar(GameObject creep)
	{
		Resources.Placeholders["Prefabs/Entities/Others/HealthBar"] = () =>
		{
			var bar = new GameObject("HealthBar");
			bar.SetActive(false);
			foreach (string name in new[] { "GreenBar", "BlackBar" })
			{
				GameObject mesh = Child(bar, name);
				mesh.AddComponent<MeshFilter>();
				mesh.AddComponent<MeshRenderer>();
			}
			return bar;
		};
		HealthBarComponent healthBar = creep.AddComponent<HealthBarComponent>();
		healthBar.componentPrefab = (GameObject)Resources.Load("Prefabs/Entities/Others/HealthBar");
		healthBar.secondsToShow = 2f;
	}

	/// <summary>
	/// The creep's "Model": its blank mesh renderer with one tinted material, that the creep's
	/// abilities hide, show and re-shade (teleporter, invisible, antislower).
	/// </summary>
	private static void CreepModel(GameObject creep)
	{
		Material material = new Material(Shader.Find("Mobile/VertexLit Colored"));
		material.SetColor("_Color", Color.white);
		Child(creep, "Model").AddComponent<MeshRenderer>().sharedMaterial = material;
	}

	/// <summary>
	/// The creep plays a short "death" clip when it dies and leaves the field when the clip ends,
	/// as the art's death animation makes it. Instantiate does not copy an Animation's clips, so
	/// each copy gets its clip on waking, before the creep's own Awake reads its animations.
	/// </summary>
	private static void DeathAnimation(GameObject creep)
	{
		creep.AddComponent<Animation>();
		creep.AddComponent<DeathClip>();
	}

	private class DeathClip : MonoBehaviour
	{
		void Awake()
		{
			GetComponent<Animation>().AddClip(new AnimationClip { length = 0.5f, wrapMode = WrapMode.Once }, AnimationNames.Death);
		}
	}

	/// <summary>
	/// The level's notifications: the containers and anchors its notices find by name, the
	/// notification prefabs (absent art) as placeholders, and the manager, which hears the waves
	/// and the session and fills its pool as it wakes.
	/// </summary>
	private static void CreateNotifications()
	{
		foreach (string holder in new[] { "UINotifications", "GameSceneNotifications", "_Notifications", "WarningsAnchor", "CreepIconsContainer" })
		{
			new GameObject(holder);
		}
		foreach (string name in new[] { "standardNotification", "bonusNotification" })
		{
			Resources.Placeholders["Prefabs/GUI/Notifications/" + name] = () => NotificationPrefab<NotificationEntity>(name);
		}
		foreach (string name in new[] { "textNotification", "dialogNotificationWithOkButton", "warningNotification" })
		{
			Resources.Placeholders["Prefabs/GUI/Notifications/" + name] = () => NotificationPrefab<TalkNotificationEntity>(name);
		}
		CreateHintAndCreepInfoPrefabs();
		SceneObject<NotificationManager>("NotificationManager", m => m.infoCardController = NotificationInfoCard());
	}

	/// <summary>
	/// The info card a clicked creep icon shows its creep on (its widgets placeholders), under the
	/// dialogs' container.
	/// </summary>
	private static InfoCardController NotificationInfoCard()
	{
		GameObject info = Child(GameObject.Find("UINotifications"), "InfoCard");
		info.SetActive(false);
		InfoCardController card = info.AddComponent<InfoCardController>();
		card.cardSprite = AtlasSprite(info, "CardSprite");
		card.creepSprite = AtlasSprite(info, "CreepSprite");
		Placeholders(card);
		info.SetActive(true);
		return card;
	}

	/// <summary>
	/// The notices the map's dialogs name besides the talks: the map and GUI hints, the creep info
	/// talk with its stat labels, the creep icon's effects component, and the cutscene's map object
	/// (absent art: blank placeholders).
	/// </summary>
	private static void CreateHintAndCreepInfoPrefabs()
	{
		Resources.Placeholders["Prefabs/GUI/Notifications/mapHintNotification"] = () => NotificationPrefab<MapHintNotificationEntity>("mapHintNotification");
		Resources.Placeholders["Prefabs/GUI/Notifications/guiHintNotification"] = () => NotificationPrefab<GUIHintNotificationEntity>("guiHintNotification");
		Resources.Placeholders["Prefabs/GUI/Notifications/creepInfoNotification"] = () =>
		{
			GameObject go = NotificationPrefab<CreepInfoNotificationEntity>("creepInfoNotification");
			Child(go, "CreepWaveIcon").AddComponent<UISprite>();
			foreach (string label in new[] { "CreepHealthTF", "CreepSpeedTF", "CreepCostTF" })
			{
				Child(go, label).AddComponent<UILabel>();
			}
			return go;
		};
		Resources.Placeholders["Prefabs/GUI/Notifications/creepNotification"] = () =>
		{
			GameObject go = NotificationPrefab<CreepNotificationEntity>("creepNotification");
			go.AddComponent<UIFXComponent>();
			return go;
		};
		Resources.Placeholders["Prefabs/Entities/MapObjects/L1_Gate"] = () => new GameObject("L1_Gate");
	}

	/// <summary>
	/// A talk's frame, which its HelperController sizes around the talk's text (the field padded on
	/// each side, the OK button at its corner) while the talk shows and once more as its show ends:
	/// the field, its circle and decoration (blank, as the art is absent).
	/// </summary>
	private static void TalkFrame(TalkNotificationEntity entity)
	{
		GameObject talk = entity.gameObject;
		HelperController frame = talk.AddComponent<HelperController>();
		frame.field = Child(talk, "Field").AddComponent<UISlicedSprite>();
		frame.circle = Child(talk, "Circle").AddComponent<UISprite>();
		frame.decor = Child(talk, "Decor").AddComponent<UISprite>();
		frame.label = talk.transform.FindChild("Text").GetComponent<UILabel>();
		frame.okButton = talk.transform.FindChild("DismissButton").gameObject;
		entity.viewController = frame;
	}

	/// <summary>
	/// A blank notice: its text and icon; a talk also its speaker's name and icon and the button
	/// that dismisses it; a creep notice its circle and back.
	/// </summary>
	private static GameObject NotificationPrefab<T>(string name) where T : NotificationEntity
	{
		var go = new GameObject(name);
		go.SetActive(false);
		Child(go, "Text").AddComponent<UILabel>();
		Child(go, "Icon").AddComponent<UISprite>();
		if (typeof(TalkNotificationEntity).IsAssignableFrom(typeof(T)))
		{
			Child(go, "CharacterName").AddComponent<UILabel>();
			Child(go, "CharacterIcon").AddComponent<UISprite>();
			Message(Child(go, "DismissButton"), go, "Dismiss");
		}
		if (typeof(T) == typeof(CreepNotificationEntity))
		{
			Child(go, "Circle").AddComponent<UISprite>();
			Child(go, "Back").AddComponent<UISprite>();
		}
		T entity = go.AddComponent<T>();
		if (entity is TalkNotificationEntity) TalkFrame(entity as TalkNotificationEntity);
		return go;
	}

	IEnumerator Start()
	{
		ProfileManager.Instance.TransactionError += t => BootError = BootError ?? t.Error;
		UILoadScreen.Instance.StartLoadScreen();
		UILoadScreen.Instance.StartLoadScreen(0f, 0.1f, Localization.instance.Get("#DOWNLOADING"), 10, true, false);

		ITransaction step = ProfileManager.Instance.DoLogin(LoginTypes.Editor, SystemInfo.deviceUniqueIdentifier, string.Empty);
		yield return StartCoroutine(Wait(step));

		string language = Localization.instance.startingLanguage;
		step = ProfileManager.Instance.LoadLocalization(language);
		yield return StartCoroutine(Wait(step));
		if (BootError == null)
		{
			((LocalizationExt)Localization.instance).SetAltLocalization(language, (LocalizationSL)step.GetResult());
		}

		bool loaded = false;
		ResourceManager.Instance.LoadingProgressChanged += (name, from, to) =>
			UILoadScreen.Instance.StartLoadScreen(from, to, name, 1, false, false);
		ResourceManager.Instance.LoadCompleted += (sender, e) => loaded = true;
		ResourceManager.Instance.StartLoad();
		while (!loaded && BootError == null)
		{
			yield return null;
		}

		ProfileManager.Instance.SetupEmptyProfile();
		step = ProfileManager.Instance.LoadProfile();
		yield return StartCoroutine(Wait(step));
		if (BootError != null)
		{
			yield break;
		}

		StatisticsManager.Instance.InitLevelManager(LevelManager.Instance);
		// Online, the SyncManager removed itself.
		if (SyncManager.Instance != null)
		{
			SyncManager.Instance.enabled = true;
		}
		LevelManager.Instance.MenuLoaded += (sender, e) => IsBooted = true;
		LevelManager.Instance.BackToMenu();
	}

	/// <summary>
	/// Waits for a transaction; its error stops the boot.
	/// </summary>
	private IEnumerator Wait(ITransaction transaction)
	{
		while (!transaction.IsDone)
		{
			yield return null;
		}
		if (transaction.Error != null)
		{
			BootError = transaction.Error;
			Debug.LogError("The start stopped: " + transaction.Error.Message);
		}
	}
}
