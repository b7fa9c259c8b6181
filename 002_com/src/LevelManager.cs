/*
 * Moves the game between the menu, comics scenes and play sessions, and keeps the level being
 * played. LoadLevel stores the chosen LevelStatistic and either plays the level's intro comics
 * first or starts LoadLevelAsync. When CheckIntroStart is called after comics, it picks what
 * follows: the pending level, a queued second comics part, or the menu. LoadComicsAsync always
 * passes through ClearScene and then loads a named scene, or MenuScene when the name is empty.
 * LoadLevelAsync loads ClearScene, then HUDScene, then the level scene on top. Each path moves the
 * load screen forward in stages and sets GlobalState so other code can tell menu time from session
 * time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using com.fenbenix.objectmodel;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.towers;
using com.fenbenix.td.level;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.xml;
using com.fenbenix.td.utils.flurry;
using UnityEngine;
using UObject = UnityEngine.Object;

public class LevelManager : BaseMediator
{
  /// <summary>
  /// Raised as the last step of LoadLevelAsync, after GameManager has been put into Initializing,
  /// so listeners see the level scene and the HUD both loaded.
  /// </summary>
  public event EventHandler LevelLoaded;
  /// <summary>
  /// Raised by BackToMenu before InSession is cleared and before any scene is unloaded.
  /// </summary>
  public event EventHandler LevelUnloading;
  /// <summary>
  /// Raised only on the menu path of LoadComicsAsync, after MenuScene has finished loading.
  /// </summary>
  public event EventHandler MenuLoaded;

  /// <summary>
  /// Set only by LoadLevel. The properties below fall back to "unknown", Normal or null while it is
  /// still null.
  /// </summary>
  public LevelStatistic CurrentLevel { get; private set; }
  public GameStates LastSessionResult { get; set; }
  public GlobalModes GlobalState { get; private set; }
  public UnityEngine.Camera MainCamera { get; private set; }

  /// <summary>
  /// Set in Awake and cleared in OnDestroy, so it refers to whichever instance ran Awake most
  /// recently.
  /// </summary>
  public static LevelManager Instance { get; private set; }

  public string CurrentLevelKey
  {
    get
    {
      return CurrentLevel == null ? "unknown" : CurrentLevel.LevelKey;
    }
  }

  public GameModes CurrentMode
  {
    get
    {
      return CurrentLevel == null ? GameModes.Normal : CurrentLevel.Mode;
    }
  }

  public RewardSL CurrentLevelReward
  {
    get
    {
      return CurrentLevel == null ? null : CurrentLevel.LevelSL.reward;
    }
  }

  public string CurrentMapFile
  {
    get
    {
      return CurrentLevel == null ? null : CurrentLevel.LevelSL.mapFile;
    }
  }

  public string CurrentWavesFile
  {
    get { return CurrentLevel == null ? null : CurrentLevel.LevelSL.wavesFile; }
  }

  public string testLevelName = "Level01";

  public bool InSession { get; private set; }

  public bool AutoDeck { get; set; }
  
  /// <summary>
  /// When true, LoadLevel skips any intro comics and goes straight to the level load.
  /// </summary>
  public bool goToSession = false;

  public GameModes gameMode;

  public override void Awake()
  {
    Instance = this;
    base.Awake();

    UICamera.mouseButtonsCount = 1;
    // Clears any leftover second comics part so that CheckIntroStart does not play it after a
    // reload.
    secondPartComics = null;

      // versionLabel is replaced only when a "Version" object exists in the scene; otherwise it
      // keeps whatever was assigned in the inspector.
      var versionNumberGameObject = GameObject.Find("Version");
      if (null != versionNumberGameObject)
      {
          versionLabel = versionNumberGameObject.GetComponent<UILabel>();
      }
  }

  [HideInInspector]
  public string secondPartComics = null;
  private int _loadedAssetsCounter = 0;
  protected AsyncOperation _asyncLoader;
   private int _currentLevelMedal;

  public override void Start()
  {
    MainCamera = UnityEngine.Camera.mainCamera;
  }

  /// <summary>
  /// Set by LoadLevel when intro comics are queued ahead of the level. CheckIntroStart consumes it
  /// once and then starts the level load.
  /// </summary>
  private bool introStart = false;

  public void versionClickHandler()
  {
    ClipboardHelper.clipBoard = GlobalPreferences.Instance.GetVersion();
  }

  // Called when the object gets destroyed.
  // Used for cleanup.
  private void OnDestroy()
  {
    Instance = null;
    if (null != _assetBundle)
    {
      // Unload(true) also destroys objects that were loaded from the bundle, not just the bundle
      // itself.
      _assetBundle.Unload(true);
      _assetBundle = null;
    }
  }

  private string _panelSave = string.Empty;

  /// <summary>
  /// LoadComicsAsync reads this value. When it is "LevelSelectPanel", the menu music is not
  /// restarted on the way back to the menu.
  /// </summary>
  public string SavePanelState
  {
    get
    {
      return _panelSave;
    }

    set
    {
      _panelSave = value;
    }
  }

  public string ShowLevelInLevelSelect { get; set; }

  // Used when comics on
  public void StartComics(string comicsName)
  {
    // A null or empty name falls back to the current level's comicsName, so this branch needs
    // CurrentLevel to be set.
    if (!string.IsNullOrEmpty(comicsName))
    {
      StartCoroutine(LoadComicsAsync(comicsName, 1.0f));
    }
    else
    {
      StartCoroutine(LoadComicsAsync(CurrentLevel.LevelSL.comicsName, 1.0f));
    }
  }

  public void CheckIntroStart()
  {
    // The level is checked first. For example, after LoadLevel has queued intro comics, the first
    // call loads the level, and only later calls reach secondPartComics or the menu.
    if (introStart)
    {
      introStart = false;
      StartCoroutine(LoadLevelAsync(CurrentLevel.LevelSL));
    }
    else
    {
      if (secondPartComics != null)
      {
        StartComics(secondPartComics);
        // The field is cleared after the call so that the next CheckIntroStart goes on to the menu
        // instead of repeating this part.
        secondPartComics = null;
      }
      else
      {
        BackToMenu(1.0f);
      }
    }
  }

  // Used when comics off
  public void BackToMenu()
  {
    BackToMenu(1.0f);   
  }

  /// <summary>
  /// Passing an empty name sends LoadComicsAsync down its menu path. delay is how long the current
  /// scene stays up behind the load screen.
  /// </summary>
  public void BackToMenu(float delay)
  {
    if (LevelUnloading != null)
    {
      LevelUnloading(this, EventArgs.Empty);
    }
    InSession = false;
    StartCoroutine(LoadComicsAsync(String.Empty, delay));
  }

  /// <summary>
  /// Resets the session result and empties both FX pools. All four audio flags are passed here,
  /// while the scene loads pass only the first two.
  /// </summary>
  public void ClearCurrentState()
  {
    LastSessionResult = GameStates.None;
    // clean fx pool
    Library.instance.CleanSessionFXPool();
    Library.instance.CleanUIFXPool();
    if (AudioManager.Instance != null)
    {
      AudioManager.Instance.EndAudio(true, true, true, true);
    }
  }

  private IEnumerator LoadComicsAsync(string levelName, float delay)
  {
    GlobalState = GlobalModes.Menu;
    // Menu and comics scenes use quality level 1, while LoadLevelAsync switches to level 2.
    QualitySettings.SetQualityLevel(1, true);
    Library.instance.CleanUIFXPool();
    
    // The load screen runs 0 to 0.6 while the scene unloads, and 0.6 to 1 once the new scene has
    // loaded.
    UILoadScreen.Instance.StartLoadScreen(0f, 0.6f, Localization.instance.Get("#LOADING"), 60, true, false);
    

    if (null != MainCamera)
    {
      MainCamera.enabled = true;
    }
    yield return new WaitForSeconds(delay);
    if (AudioManager.Instance != null)
    {
      AudioManager.Instance.EndAudio(true, true, false, false);
    }
    // ClearScene is not awaited. Only one end-of-frame wait passes before the next load is
    // requested.
    Application.LoadLevelAsync("ClearScene");
    yield return new WaitForEndOfFrame();

    // An empty name selects MenuScene; any other name is loaded as a comics scene.
    var menuScene = string.IsNullOrEmpty(levelName);

    if (!menuScene)
    {
      _asyncLoader = Application.LoadLevelAsync(levelName);

      if (_asyncLoader != null)
      {
        while (!_asyncLoader.isDone)
        {
          yield return null;
        }
      }
    }
    else
    {
      if (AudioManager.Instance != null && Instance.SavePanelState != "LevelSelectPanel")
      {
        AudioManager.Instance.StartMusic(MusicList.MENU_MUSIC, null);
      }
      _asyncLoader = Application.LoadLevelAsync("MenuScene");

      if (_asyncLoader != null)
      {
        while (!_asyncLoader.isDone)
        {
          yield return null;
        }
      }
    }
    // Unused assets are freed and the GC is run only after the new scene has finished loading, so
    // the old scene's assets are already unreferenced.
    Resources.UnloadUnusedAssets();
    GC.Collect();
    if (!menuScene)
    {
      UILoadScreen.Instance.StartLoadScreen(0.6f, 1f, Localization.instance.Get("#LOADING"), 2, false, true);
    }
    else
    {
      UILoadScreen.Instance.StartLoadScreen(0.6f, 1f, Localization.instance.Get("#LOADING"), 60, false, true);

      if (MenuLoaded != null)
      {
        MenuLoaded(this, EventArgs.Empty);
      }       
    }
    MainCamera.enabled = true;
  }

  public void LoadLevel(LevelStatistic ls)
  {
    CurrentLevel = ls;

    if (!goToSession)
    {
      // Intro comics play only on a first attempt in Normal mode. For example, Wins=0 and Loses=0
      // plays the intro, while a level lost once (Loses=1) loads directly.
      if (CurrentLevel.LevelSL.introComicsName != null && CurrentLevel.Loses == 0 && CurrentLevel.Wins == 0 && CurrentLevel.Mode == GameModes.Normal)
      {
        introStart = true;
        StartComics(CurrentLevel.LevelSL.introComicsName);
      }
      else
      {
        StartCoroutine(LoadLevelAsync(CurrentLevel.LevelSL));
      }
    }
    else
    {
      StartCoroutine(LoadLevelAsync(CurrentLevel.LevelSL));
    }
  }

  public void Quit()
  {
    Application.Quit();
  }

  /// <summary>
  /// With an empty sceneName only the resets before the check run: no scene loads, InSession stays
  /// unchanged, and LevelLoaded is not raised.
  /// </summary>
  private IEnumerator LoadLevelAsync(LevelSL levelSL)
  {
    GlobalState = GlobalModes.Session;

    if (AudioManager.Instance != null)
    {
      AudioManager.Instance.EndAudio(true, true, false, false);
    }
    LastSessionResult = GameStates.None;
    // clean fx pool
    Library.instance.CleanUIFXPool();
    if (levelSL.sceneName.Length > 0)
    {
      yield return new WaitForEndOfFrame();

      QualitySettings.SetQualityLevel(2, true);

      UILoadScreen.Instance.StartLoadScreen(0.0f, 0.2f, Localization.instance.Get("#LOADING"), 60, true, false);

      // Unlike LoadComicsAsync, each load here is awaited before the next starts. The load screen
      // steps 0→0.2→0.5→0.7→1 across them.
      _asyncLoader = Application.LoadLevelAsync("ClearScene");
      if (_asyncLoader != null)
      {
        while (!_asyncLoader.isDone)
        {
          yield return null;
        }
      }

      yield return new WaitForEndOfFrame();

      UILoadScreen.Instance.StartLoadScreen(0.2f, 0.5f, Localization.instance.Get("#LOADING"), 60, false, false);

      _asyncLoader = Application.LoadLevelAsync("HUDScene");
      if (_asyncLoader != null)
      {
        while (!_asyncLoader.isDone)
        {
          yield return null;
        }
      }

      UILoadScreen.Instance.StartLoadScreen(0.5f, 0.7f, Localization.instance.Get("#LOADING"), 60, false, false);

      // InSession turns on after the HUD is up but before the level scene has loaded.
      InSession = true;

      // The level is loaded additively so that HUDScene stays loaded alongside it.
      _asyncLoader = Application.LoadLevelAdditiveAsync(levelSL.sceneName);
      if (_asyncLoader != null)
      {
        while (!_asyncLoader.isDone)
        {
          yield return null;
        }
      }

      FlurryProxy.FlurryLogEvent("Started level " + levelSL.name);

      yield return new WaitForEndOfFrame();

      // The game state is set to Initializing before LevelLoaded fires, so handlers already see
      // the new state.
      GameManager.Instance.SetState(GameStates.Initializing, EventArgs.Empty);

      UILoadScreen.Instance.StartLoadScreen(0.7f, 1f, Localization.instance.Get("#LOADING"), 60, false, true);

      if (LevelLoaded != null)
      {
        LevelLoaded(this, EventArgs.Empty);
      }
    }
  }

  private void OnApplicationQuit()
  {
  }

  private AssetBundle _assetBundle;
  public UILabel versionLabel;
  private int _bundleVersion;

  /// <summary>
  /// Plain storage; nothing in this class reads or writes it except through this property.
  /// </summary>
  public int CurrentLevelMedal
  {
    get { return _currentLevelMedal; }
    set { _currentLevelMedal = value; }
  }

  public static bool isLibraryLoaded = false;
}
