using System;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;
using UnityEngine;

///<summary>
/// Діалог настройки игры
///</summary>
public class SettingsMessageBoxController : Mediator
{
    /// <summary>
    /// Состояние активности настроек
    /// </summary>
    public static bool IsShowed = false;


    private UISprite lineMusic;
    private UISprite lineVolume;
    private UISprite lineVoice;
    private UISlider sliderMusic;
    private UISlider sliderVolume;
    private UISlider sliderVoice;
    private UISlicedSprite tint;

    public EventHandler<ResultEventArgs> ReturnResultDelegate;
    private Transform _creditsButton;
    private Transform _resetButton;
    private Transform _exitButton;
    private Transform _restartButton;
    private Transform _profileButton;
    private Transform _continueButton;

    private Transform _closeButton;
    private UIPanel _dialogPanel;
    private GameStates _stateBeforeSettings;
    private UIButtonMessage _bgButton;

    private UIPopupListExt _resolutionPopup;
    private UIImageCheckbox _resolutionButton;
    private UIPanel _resolutionButtonPanel;

    private string _newResolution;

    private UIImageCheckbox _fullscreenButton;
    private UILabel _fullscreenButtonLabel;

    public override void Awake()
    {
        base.Awake();

        _creditsButton = SearchForGameObject(info.transform, "CreditsButton");
        _profileButton = SearchForGameObject(info.transform, "ProfileButton");
        _restartButton = SearchForGameObject(info.transform, "RestartButton");
        _resetButton   = SearchForGameObject(info.transform, "ResetButton");
        _exitButton    = SearchForGameObject(info.transform, "ExitButton");
        _continueButton = SearchForGameObject(info.transform, "ContinueButton");
        _closeButton   = SearchForGameObject(info.transform, "CloseBtn");

        Transform fButtonTr = SearchForGameObject(info.transform, "FullscreenButton");
        if (null != fButtonTr)
        {
            _fullscreenButton = fButtonTr.GetComponent<UIImageCheckbox>();

            Transform fButtonLabelTr = SearchForGameObject(fButtonTr, "FullscreenButtonLabel");
            if (null != fButtonLabelTr)
            {
                _fullscreenButtonLabel = fButtonLabelTr.GetComponent<UILabel>();
                if (null != _fullscreenButtonLabel)
                {
                    if (!ScreenResolutionManager.Instance.FullScreen) {
                        _fullscreenButtonLabel.text = Localization.instance.Get("#EXTEND_FULLSCREEN");
                    }
                    else {
                        _fullscreenButtonLabel.text = Localization.instance.Get("#TURN_TO_WINDOWED");
                    }
                    _fullscreenButton.isChecked = ScreenResolutionManager.Instance.FullScreen;
                }
            }
        }

        Transform pTr =SearchForGameObject(info.transform, "ResolutionPopup");
        if(null != pTr)
        {
            _resolutionPopup = pTr.GetComponent<UIPopupListExt>();
            if(null!=_resolutionPopup)
            {
                foreach(string res in ScreenResolutionManager.SupportedResolutions.Keys)
                {
                    _resolutionPopup.items.Add(res);
                }

                _resolutionPopup.selection = ScreenResolutionManager.Instance.CurrentResolutionKey;
            }
        }

        Transform rdTr =SearchForGameObject(info.transform, "ResolutionButton");
        if(null != rdTr)
        {
            _resolutionButton = rdTr.GetComponent<UIImageCheckbox>();
            _resolutionButtonPanel = rdTr.GetComponent<UIPanel>();
        }

        _dialogPanel = GetComponent<UIPanel>();
        _bgButton = transform.FindChild("Bg").GetComponent<UIButtonMessage>();

        if(ScreenResolutionManager.Instance!=null)
        {
            ScreenResolutionManager.Instance.ChangedResolution += new EventHandler(Handle_resolutionManagerChangedResolution);
        }


        Transform tmp = transform.FindChild("LineMusic");
        if (tmp != null)
        {
            lineMusic = tmp.GetComponent<UISprite>();
        }

        tmp = transform.FindChild("LineVolume");
        if (tmp != null)
        {
            lineVolume = tmp.GetComponent<UISprite>();
        }

        tmp = transform.FindChild("LineVoice");
        if (tmp != null)
        {
            lineVoice = tmp.GetComponent<UISprite>();
        }

        tmp = transform.FindChild("SliderMusic");
        if (tmp != null)
        {
            sliderMusic = tmp.GetComponent<UISlider>();
        }
        tmp = transform.FindChild("SliderVolume");
        if (tmp != null)
        {
            sliderVolume = tmp.GetComponent<UISlider>();
        }
        tmp = transform.FindChild("SliderVoice");
        if (tmp != null)
        {
            sliderVoice = tmp.GetComponent<UISlider>();
        }

        if (!AudioManager.Instance.MusicMute)
        {
            sliderMusic.sliderValue = AudioManager.Instance.MusicVolume;
        }
        else
        {
            sliderMusic.sliderValue = 0;
            lineMusic.enabled = true;
        }

        if (!AudioManager.Instance.SoundMute)
        {
            sliderVolume.sliderValue = AudioManager.Instance.SoundVolume;
        }
        else
        {
            sliderVolume.sliderValue = 0;
            lineVolume.enabled = true;
        }

        if (!AudioManager.Instance.VoiceMute)
        {
            sliderVoice.sliderValue = AudioManager.Instance.VoiceVolume;
        }
        else
        {
            sliderVoice.sliderValue = 0;
            lineVoice.enabled = true;
        }


    }

    public override void Start()
    {
        base.Start();

        if(null!=_resolutionPopup)
        {
            _resolutionPopup.selection = ScreenResolutionManager.Instance.CurrentResolutionKey;
        }

        if (!AudioManager.Instance.SoundMute)
        {
            sliderVolume.sliderValue = AudioManager.Instance.SoundVolume;
        }

        if (!AudioManager.Instance.MusicMute)
        {
            sliderMusic.sliderValue = AudioManager.Instance.MusicVolume;
        }

        if (!AudioManager.Instance.VoiceMute)
        {
            sliderVoice.sliderValue = AudioManager.Instance.VoiceVolume;
        }

    }

    public override void Update()
    {
        base.Update();
 
        if (null != _resolutionPopup && null != _resolutionButton)
        {
            _resolutionButton.isChecked = _resolutionPopup.isOpen;

        }

        if (null != _fullscreenButtonLabel)
        {
            if (!ScreenResolutionManager.Instance.FullScreen)
            {
                _fullscreenButtonLabel.text = Localization.instance.Get("#EXTEND_FULLSCREEN");
            }
            else
            {
                _fullscreenButtonLabel.text = Localization.instance.Get("#TURN_TO_WINDOWED");
            }
            _fullscreenButton.isChecked = ScreenResolutionManager.Instance.FullScreen;
        }

    }

    public void OnToggleResolutionButton()
    {
        if (!_resolutionPopup.isOpen)
        {
            _resolutionPopup.Open();
        }
        else
        {
            _resolutionPopup.Close();
        }    
    }

    public void ResolutionSelectChange(string selection)
    {
        if (null != _resolutionPopup && _resolutionPopup.isOpen)
        {
            if (ScreenResolutionManager.Instance.CurrentResolutionKey != selection)
            {
                MessageBoxManager.Instance.Show(
                        Localization.instance.Get("#RESOLUTION_CHANGE_TITLE"),
                        Localization.instance.Get("#RESOLUTION_CHANGE_MESSAGE"),
                        Localization.instance.Get("#CANCEL"),
                        null,
                        Localization.instance.Get("#YES"),
                        ResolutionChange_DialogResult,
                        true
                    );
                _newResolution = selection;
            }
        }

        if (null != _resolutionPopup)
        {
            _resolutionPopup.Close();
        }

    }

    private void Handle_resolutionManagerChangedResolution(object sender, EventArgs e)
    {
        if (_fullscreenButton != null)
        {
            _fullscreenButton.isChecked = ScreenResolutionManager.Instance.FullScreen;
        }
        _resolutionPopup.selection = ScreenResolutionManager.Instance.CurrentResolutionKey;
    }

    /// <summary>
    /// Установка режима кнопок с елементами
    /// </summary>
    public void SwitchMode(GlobalModes mode)
    {
        switch (mode)
        {
            case GlobalModes.Menu:
                _creditsButton .gameObject.SetActiveRecursively(true);
                _resetButton   .gameObject.SetActiveRecursively(true);

                if (null != _profileButton)
                {
                    _profileButton.gameObject.SetActiveRecursively(true);
                }

                _exitButton    .gameObject.SetActiveRecursively(false);
                _restartButton .gameObject.SetActiveRecursively(false);
                _continueButton.gameObject.SetActiveRecursively(false);
                break;
            case GlobalModes.Session:
                _creditsButton .gameObject.SetActiveRecursively(false);
                _resetButton.  gameObject.SetActiveRecursively(false);

                if (null != _profileButton)
                {
                    _profileButton.gameObject.SetActiveRecursively(false);
                }

                _exitButton    .gameObject.SetActiveRecursively(true);
                _restartButton .gameObject.SetActiveRecursively(true);
                _continueButton.gameObject.SetActiveRecursively(true);

                if (GameManager.Exists)
                {
                    _stateBeforeSettings = GameManager.Instance.currentGameState;
                    GameManager.Instance.SetState(GameStates.Pause, EventArgs.Empty);
                }

                break;
        }
        IsShowed = true;
    }

    /// <summary>
    /// Переключение отключения музыки
    /// </summary>
    public void OnMusicSliderChange(float val)
    {
        if (null != _dialogPanel && !_dialogPanel.enabled) { return; }

        if (val == 0)
        {
            lineMusic.enabled = true;
            AudioManager.Instance.MusicMute = true;
            AudioManager.Instance.MusicVolume = 0.0f;
        }
        else
        {
            lineMusic.enabled = false;
            AudioManager.Instance.MusicMute = false;
            AudioManager.Instance.MusicVolume = val;
        }

    }

    /// <summary>
    /// Переключение отключения звуков
    /// </summary>
    public void OnVolumeSliderChange(float val)
    {
        if (null != _dialogPanel && !_dialogPanel.enabled) { return; }

        if (val == 0)
        {
            lineVolume.enabled = true;
            AudioManager.Instance.SoundMute = true;
            AudioManager.Instance.SoundVolume = 0.0f;
        }
        else
        {
            lineVolume.enabled = false;
            AudioManager.Instance.SoundMute = false;
            AudioManager.Instance.SoundVolume = val;
        }

    }
    
    /// <summary>
    /// Переключение отключения голоса
    /// </summary>
    public void OnVoiceSliderChange(float val)
    {
        if (null != _dialogPanel && !_dialogPanel.enabled) { return; }

        if (val == 0)
        {
            lineVoice.enabled = true;
            AudioManager.Instance.VoiceMute = true;
            AudioManager.Instance.VoiceVolume = 0.0f;
        }
        else
        {
            lineVoice.enabled = false;
            AudioManager.Instance.VoiceMute = false;
            AudioManager.Instance.VoiceVolume = val;
        }
    }

    public void PlayTestSound()
    {
        AudioManager.Instance.PlayGUISound("Click_Arrow");
    }

    ///<summary>
    /// Обработчик нажатий кнопок
    ///</summary>
    public void ButtonClickHandler(GameObject go)
    {
        if (null != _dialogPanel && !_dialogPanel.enabled) { return; }

        switch (go.name)
        {
            case "MusicIco":
                if (AudioManager.Instance.MusicMute)
                {
                    lineMusic.enabled = false;
                    AudioManager.Instance.MusicMute = false;
                    sliderMusic.sliderValue = AudioManager.Instance.MusicVolume;
                }
                else
                {
                    float origVol = AudioManager.Instance.MusicVolume;
                    lineMusic.enabled = true;
                    AudioManager.Instance.MusicMute = true;
                    sliderMusic.sliderValue = 0;
                    AudioManager.Instance.MusicVolume = origVol;
                }
                break;
            case "VolumeIco":
                if (AudioManager.Instance.SoundMute)
                {
                    lineVolume.enabled = false;
                    AudioManager.Instance.SoundMute = false;
                    sliderVolume.sliderValue = AudioManager.Instance.SoundVolume;
                }
                else
                {
                    float origVol = AudioManager.Instance.SoundVolume;
                    lineVolume.enabled = true;
                    AudioManager.Instance.SoundMute = true;
                    sliderVolume.sliderValue = 0;
                    AudioManager.Instance.SoundVolume = origVol;
                }
                break;
            case "VoiceIco":
                if (AudioManager.Instance.VoiceMute)
                {
                    lineVoice.enabled = false;
                    AudioManager.Instance.VoiceMute = false;
                    sliderVoice.sliderValue = AudioManager.Instance.VoiceVolume;
                }
                else
                {
                    float origVol = AudioManager.Instance.VoiceVolume;
                    lineVoice.enabled = true;
                    AudioManager.Instance.VoiceMute = true;
                    sliderVoice.sliderValue = 0;
                    AudioManager.Instance.VoiceVolume = origVol;
                }
                break;
            case "ResetButton":
                this.Show(false);
                
                MessageBoxManager.Instance.Show(
                    Localization.instance.Get("#RESET_PROGRESS_TITLE"),
                    Localization.instance.Get("#RESET_PROGRESS_MESSAGE"),
                    Localization.instance.Get("#CANCEL"),
                    null,
                    Localization.instance.Get("#YES"),
                    ResetProfile_DialogResult,
                    true
                );

                break;
            case "ProfileButton":
                this.Show(false);

                MessageBoxManager.Instance.Show(
                    Localization.instance.Get("#CHANGE_PROFILE_TITLE"),
                    Localization.instance.Get("#CHANGE_PROFILE_MESSAGE"),
                    Localization.instance.Get("#CANCEL"),
                    null,
                    Localization.instance.Get("#YES"),
                    ChangeProfile_DialogResult,
                    true
                );

                break;
            case "CreditsButton":
                this.Show(false);

                UIPanelManager panelManager = GameObject.Find("01_MainMenu").GetComponent<UIPanelManager>();
                panelManager.StartSetCurrentPanel("CreditsPanel", "PlayMenuPanel");

                Close(go.name);
                break;
            case "Tint":
                Close(go.name);
                break;
            case "RestartButton":
                this.Show(false);

                MessageBoxManager.Instance.Show(
                    Localization.instance.Get("#RESTART_SESSION_TITLE"),
                    Localization.instance.Get("#RESTART_SESSION_MESSAGE"),
                    Localization.instance.Get("#CANCEL"),
                    null,
                    Localization.instance.Get("#YES"),
                    Reload_DialogResult, true
                 );
                break;
            case "ExitButton":
                this.Show(false);

                int answerID = MessageBoxManager.Instance.Show(
                    Localization.instance.Get("#EXIT_TITLE"),
                    Localization.instance.Get("#EXIT_MESSAGE_GAME"),
                    Localization.instance.Get("#CANCEL"),
                    Localization.instance.Get("#EXIT_GAME_BTN"),
                    Localization.instance.Get("#EXIT_MENU_BTN"),
                    Exit_DialogResult,
                    true
                );
                MessageBoxManager.Instance.SetRedButtonMSBox(answerID, false, true, false);
                break;
            case "ContinueButton":
                Close(go.name);
                break;
        }
    }

    public void ToggleFullscreen()
    {
        if (null != _dialogPanel && !_dialogPanel.enabled)
        {
            return;
        }

        if(ScreenResolutionManager.Instance!=null)
        {
            ScreenResolutionManager.Instance.ChangeResolution(null, !Screen.fullScreen);
        }
    }

    public void Credits_DialogResult(object sender, ResultEventArgs e)  
    {
        Show(true);
    }

    private void ResolutionChange_DialogResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            ScreenResolutionManager.Instance.ChangeResolution(_newResolution, Screen.fullScreen);
        }
        else
        {
            _resolutionPopup.selection = ScreenResolutionManager.Instance.CurrentResolutionKey;
        }
    }

    private void ResetProfile_DialogResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            ProfileManager.Instance.ResetProfile().Done += new TransactionDelegate(ResetProfile_DoneHandle);
        }
        else if(e.ClikedButton=="ButtonLeft")
        {
            Show(true);
        }
    }
    
    private void ResetProfile_DoneHandle(ITransaction sender)
    {
        if (sender.Error != null)
        {
            return;
        }

        Close("ButtonRight");
        ErrorManager.Instance.Reload(true);
    }

    private void ChangeProfile_DialogResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            Close("");
        }
        else if (e.ClikedButton == "ButtonLeft")
        {
            Show(true);
        }
    }

    private void Reload_DialogResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            Close(e.ClikedButton);
            if (GameManager.Instance.currentGameState != GameStates.GameOver
                &&
                GameManager.Instance.currentGameState != GameStates.Win
                &&
                GameManager.Instance.currentGameState != GameStates.Lose)
            {
                GameManager.Instance.SetState(GameStates.Reset, EventArgs.Empty);
                GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty);
            }
        }
        else if (e.ClikedButton == "ButtonLeft")
        {
            Show(true);
        }
    }

    private void Exit_DialogResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            Close("");
            Time.timeScale = 1.0f;
            GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty);
            GameManager.Instance.SetState(GameStates.Stop, EventArgs.Empty);
            GameManager.Instance.SetState(GameStates.Exit, EventArgs.Empty);
            LevelManager.Instance.BackToMenu(0.5f);
        }
        else if (e.ClikedButton == "ButtonLeft")
        {
            Show(true);
        }
        else if (e.ClikedButton == "ButtonCenter")
        {
            LevelManager.Instance.Quit();
        }
    }

    public void Show(bool show)
    {
        if (null != _dialogPanel)
        {
            IsShowed = show;
#if !UNITY_WEBPLAYER
            _dialogPanel.enabled = show;
            _creditsButton.collider.enabled = show;
            _resetButton.collider.enabled = show;
            _exitButton.collider.enabled = show;
            _restartButton.collider.enabled = show;
            if (null != _profileButton)
            {
                _profileButton.collider.enabled = show;
            }
            _continueButton.collider.enabled = show;
            _fullscreenButton.collider.enabled = show;
            _closeButton.collider.enabled = show;
            sliderVolume.enabled = show;
            sliderMusic.enabled = show;
            sliderVoice.enabled = show;
            sliderVolume.thumb.collider.enabled = show;
            sliderMusic.thumb.collider.enabled = show;
            sliderVoice.thumb.collider.enabled = show;
            _resolutionButtonPanel.enabled = show;
            _resolutionPopup.Close();
#endif
            _bgButton.functionName = (show ? ("ButtonClickHandler") : (String.Empty));
        }

        if (null != _fullscreenButton)
        {
            _fullscreenButton.isChecked = ScreenResolutionManager.Instance.FullScreen;
        }

        if (null != _resolutionPopup)
        {
            _resolutionPopup.selection = ScreenResolutionManager.Instance.CurrentResolutionKey;
        }
    }

    public void Close(string resultButton)
    {
        if (resultButton != "ButtonRight" && GameManager.Exists && _stateBeforeSettings == GameStates.Play)
        {
            GameManager.Instance.SetState(GameStates.Resume, EventArgs.Empty);
        }
        IsShowed = false;
        MessageBoxManager.Instance.OnCloseEvent(this, EventArgs.Empty);
        if (null != gameObject)
        {
            Destroy(gameObject);
        }
    }

    public void Close(GameObject go)
    {
        Close(String.Empty);
    }

    private void OnDestroy()
    {
        if (ScreenResolutionManager.Instance != null)
        {
            ScreenResolutionManager.Instance.ChangedResolution -= new EventHandler(Handle_resolutionManagerChangedResolution);
        }
    }
}
