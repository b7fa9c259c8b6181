/*
 * Drives the in-session control strip: the speed, pause, settings and info buttons are found by
 * name under the mediator's info transform in Awake, and each is wired to a handler through its
 * IsCheckedChanged event. Button presses push state into GameManager (SetState, SetPlayState) and
 * into Time.timeScale. GameManager's onStateChanged and onPlayStateChanged events push state back,
 * resetting the buttons, the pause tween and audio. After a press, the speed and pause buttons are
 * disabled and later re-enabled by coroutines timed from buttonActiveDelay. The GameManager
 * subscriptions made in Awake are removed in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.core;
using UnityEngine;

public class SessionControlsPanelController : Mediator
{
    public GameObject SessionLevelInfoPrefab;

    /// <summary>
    /// Current game speed multiplier, copied into Time.timeScale; only 1 (normal) or 2 (fast) is
    /// ever assigned.
    /// </summary>
    private float _speed;

    // button objects
    private UIImageCheckbox _btnSpeed;
    private UIImageCheckbox _stbPause;
    private UIImageCheckbox _optionsBtn;
    private UIImageCheckbox _infoBtn;

    private UITweener _pauseTweener;

    /// <summary>
    /// Seconds the speed button stays disabled after a press; the pause button waits half of it, so
    /// the default 1 gives 0.5 seconds.
    /// </summary>
    [HideInInspector]
    public float buttonActiveDelay = 1f;

    /// <summary>
    /// Instance of SessionLevelInfoPrefab created by OnInfo; while it is non-null, further info
    /// clicks create nothing.
    /// </summary>
    private GameObject infoGO;

	// Use this for initialization
	public override void Awake () {
        base.Awake();
        _speed = 1;

        // Options button
        
        _optionsBtn = SearchForGameObject(info.transform, "SettingsButton").GetComponent<UIImageCheckbox>();

        _infoBtn = SearchForGameObject(info.transform, "InfoButton").GetComponent<UIImageCheckbox>();

        // Speed button...
        _btnSpeed = SearchForGameObject(info.transform, "SpeedButton").GetComponent<UIImageCheckbox>();
        // A handler is attached only when the component was found on the named child.
        if (null != _btnSpeed)
        {
            _btnSpeed.IsCheckedChanged += (o, e) => ChangeSpeed();
        }

        // Pause button
        _stbPause = SearchForGameObject(info.transform, "PauseButton").GetComponent<UIImageCheckbox>();
        if (null != _stbPause)
        {
            _stbPause.IsCheckedChanged += (o, e) => SwitchPause();
            _pauseTweener = _stbPause.GetComponentInChildren<UITweener>();
        }

        if (null != _optionsBtn)
        {
            _optionsBtn.IsCheckedChanged += (o, e) => OnOptions();
        }

        // Subscribed unconditionally; OnDestroy removes these handlers again if a GameManager
        // still exists.
        GameManager.Instance.onStateChanged += GameStateHasChanged;
        GameManager.Instance.onPlayStateChanged += GamePlayStateHasChanged;

        if (null != _infoBtn)
        {
            _infoBtn.IsCheckedChanged += (o, e) => OnInfo();
        }
	}

    public override void Update()
    {
        // F11 toggles fullscreen through ScreenResolutionManager, passing the negation of the
        // current Screen.fullScreen flag.
        if (Input.GetKeyDown(KeyCode.F11))
        {
            if (null != ScreenResolutionManager.Instance)
            {
                ScreenResolutionManager.Instance.ChangeResolution(null, !Screen.fullScreen);
            }
        }
    }

    private void OnDestroy()
    {
        // Unsubscribes only when a GameManager exists, so teardown doesn't reach for Instance once
        // it is gone.
        if (GameManager.Exists)
        {
            GameManager.Instance.onStateChanged -= GameStateHasChanged;
            GameManager.Instance.onPlayStateChanged -= GamePlayStateHasChanged;
        }
    }

    public override void Start()
    {
        base.Start();
        // Every session starts at normal speed, whatever Time.timeScale was left at before.
        _speed = 1;
        Time.timeScale = _speed;
    }

    void GameStateHasChanged(object state, System.EventArgs e)
    {
        // The info button is hidden on every state change and shown again only in the FirstPause
        // branch.
        _infoBtn.transform.localScale = Vector3.zero;
        if((GameStates)state == GameStates.EndLevel)
        {
            AudioManager.Instance.RemoveAllSounds();
        }
        else if ((GameStates)state == GameStates.Pause)
        {
            // On Pause, the pause button is shown unchecked with its tween reset and disabled, and
            // audio is paused through the four flags.
            _stbPause.isChecked = false;
            _pauseTweener.Reset();
            _stbPause.SetState(false);
            _pauseTweener.enabled = false;
            AudioManager.Instance.PauseAudio(false, false, false, false);
        }
        else if ((GameStates)state == GameStates.FirstPause)
        {
            // FirstPause checks the pause button, restarts its tween and shows the info button;
            // PauseAudio gets true as its third flag here instead of false.
            _stbPause.isChecked = true;
            _pauseTweener.enabled = true;
            _pauseTweener.Reset();
            _pauseTweener.Play(true);
            AudioManager.Instance.PauseAudio(false, false, true, false);
            _infoBtn.transform.localScale = Vector3.one;
        }
        else if ((GameStates)state ==GameStates.BossFightStart || (GameStates)state ==GameStates.BossFightEnd)
        {
            // Boss fight start or end returns every control to its default: pause unchecked, speed
            // back to 1, speed and options unchecked, and all sounds removed.
            _stbPause.isChecked = false;
            _stbPause.SetState(false);
            _pauseTweener.Reset();
            _speed = 1;
            Time.timeScale = _speed;
            _btnSpeed.isChecked = false;
            _btnSpeed.SetState(false);
            _optionsBtn.isChecked = false;
            _optionsBtn.SetState(false);
            AudioManager.Instance.RemoveAllSounds();
        }
        else if((GameStates)state == GameStates.SettingsClosed)
        {
            _optionsBtn.isChecked = false;
            _optionsBtn.SetState(false);
        }
    }

    void GamePlayStateHasChanged(object state, System.EventArgs e)
    {
        // Same reset as the boss-fight branch, except that sounds are left playing.
        if ((GamePlayStates)state == GamePlayStates.FDAchievementCompleted)
        {
            _stbPause.isChecked = false;
            _stbPause.SetState(false);
            _pauseTweener.Reset();
            _speed = 1;
            Time.timeScale = _speed;
            _btnSpeed.isChecked = false;
            _btnSpeed.SetState(false);
            _optionsBtn.isChecked = false;
            _optionsBtn.SetState(false);
        }
    }
	
	// button callbacks
	public void SwitchPause()
	{
        GameManager.Instance.SetPlayState(GamePlayStates.None);
		// The branch follows GameManager's current state, not the checkbox: any state other than
		// Pause leads to Pause, and Pause leads to Resume.
		if(GameManager.Instance.currentGameState != GameStates.Pause)
		{
			_stbPause.SetState(true);
			_pauseTweener.enabled = true;
			_pauseTweener.Reset();
			_pauseTweener.Play(true);
			GameManager.Instance.SetState(GameStates.Pause);
		}
		else
		{
			_stbPause.SetState(false);
			_pauseTweener.Reset();
			_pauseTweener.enabled = false;
			GameManager.Instance.SetState(GameStates.Resume);
		}
		// A checked button restarts its tween after the toggle, so it animates even when the
		// branch above disabled the tween.
		if(_stbPause.isChecked)
		{
			_pauseTweener.enabled = true;
			_pauseTweener.Reset();
			_pauseTweener.Play(true);
		}
		// Locks the button against repeated presses; PauseButtonDelay re-enables it, but only when
		// the info GameObject is active, otherwise it stays disabled.
		_stbPause.isEnabled = false;
        if (info.gameObject.active)
        {
            StartCoroutine(PauseButtonDelay());
        }
	}

    void OnOptions()
    {
        GameManager.Instance.SetPlayState(GamePlayStates.None);
        MessageBoxManager.Instance.ShowSettings(GlobalModes.Session);
        // Removing before adding keeps exactly one OnSettingsClose subscription, however many
        // times settings are opened.
        MessageBoxManager.Instance.onClose -= OnSettingsClose;
        MessageBoxManager.Instance.onClose += OnSettingsClose;
        InputController inputController = _optionsBtn.GetComponent<InputController>();
        // The options button's InputController stays disabled while the dialog is open and is
        // re-enabled in OnSettingsClose.
        inputController.enabled = false;
    }

    void OnInfo()
    {
        // Only one info panel can exist; the prefab is added as a child of the object named
        // GUICamera at z -150, and clicks are ignored while infoGO is set.
        if (infoGO == null)
        {
            _infoBtn.isChecked = false;
            GameObject CamGUI = GameObject.Find("GUICamera");
            infoGO = NGUITools.AddChild(CamGUI, SessionLevelInfoPrefab);
            infoGO.transform.localPosition = new Vector3(0, 0, -150f);
        }
    }

    void OnSettingsClose(object sender, System.EventArgs e)
    {
        // Unsubscribes itself, so it runs once for each opening of the settings.
        MessageBoxManager.Instance.onClose -= OnSettingsClose;
        _optionsBtn.isChecked = false;
        _optionsBtn.SetState(false);
        InputController inputController = _optionsBtn.GetComponent<InputController>();
        inputController.enabled = true;
    }

    private void ChangeSpeed()
	{
        GameManager.Instance.SetPlayState(GamePlayStates.None);
		// Checked means double speed: checked sets _speed to 2, unchecked sets it to 1.
		if (_btnSpeed.isChecked)
		{
			_speed = 2;
			Time.timeScale = _speed;
		}
		else
		{
			_speed = 1;
			Time.timeScale = _speed;
		}
		_btnSpeed.isEnabled = false;
        StartCoroutine(SpeedButtonDelay());
	}

    private IEnumerator SpeedButtonDelay()
    {
        yield return new WaitForSeconds(buttonActiveDelay);
        _btnSpeed.isEnabled = true;
    }
	
	private IEnumerator PauseButtonDelay()
	{
		// Waits half of buttonActiveDelay, re-enables the pause button and restarts the tween if
		// the button is checked by then.
		yield return new WaitForSeconds(buttonActiveDelay*0.5f);
		_stbPause.isEnabled = true;
		_pauseTweener.Reset();
		if(_stbPause.isChecked)
		{
			_pauseTweener.enabled = true;
			_pauseTweener.Reset();
			_pauseTweener.Play(true);
		}
	}
}
