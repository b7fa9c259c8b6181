/*
 * Controls the play menu panel. On activation it starts menu music and, if the profile has no
 * name, opens the login dialog, which re-runs the same check. Its handlers cover play, options,
 * exit and share buttons, and it rescales the top-right anchor offset whenever the screen
 * resolution changes.
 */
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;

public class PlayMenuController : Mediator
{
    public UIButtonChangePanel scoreButtonChangePanel;

    private UIPanelController _panel;
	protected UIAnchor _menuAnchor;
	/// <summary>
	/// Anchor offset captured in Awake, the base value for resolution scaling.
	/// </summary>
	protected Vector2 _defaultMenuAnchorOffset;

	#region Unity events

    public GameObject sharePanel;
    
    public override void Awake()
    {        
        GameObject anchorTopRight = GameObject.Find("RightTopAnchor");
        if (null != anchorTopRight) 
        {
            _menuAnchor = anchorTopRight.GetComponent<UIAnchor>();		
            _defaultMenuAnchorOffset = _menuAnchor.relativeOffset;
        }
        if (scoreButtonChangePanel) scoreButtonChangePanel.enabled = true;

        _panel = GetComponent<UIPanelController>();

        // Paired with the removal in OnDestroy.
        ScreenResolutionManager.Instance.ChangedResolution += Handle_screenResolutionChange;
    }

    public override void Start()
    {
        // Subscribed in Start, after Awake has found _panel.
        _panel.EventActivated += EventActivated;
    }

    private void EventActivated(object sender, System.EventArgs ar)
    {
        AudioManager.Instance.StartMusic(MusicList.MENU_MUSIC, null);
        if (string.IsNullOrEmpty(ProfileManager.Instance.Profile.Name))
        {
            // EventActivated is also the login callback, so the checks run again after the dialog;
            // a still-empty name reopens it.
            MessageBoxManager.Instance.ShowLoginDialog(EventActivated);
        }
        else if (ProfileManager.LoginType == LoginTypes.Steam && SteamAPIProxy.Instance.IsPreordered())
        {
            TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "Preorder");
        }
    }

    public override void Deactivate()
    {        
    }

    void Handle_screenResolutionChange (object sender, System.EventArgs e)
	{
		if(null!=_menuAnchor)
		{
			// Offsets scale from a 1024x768 base. For example, a default x of 0.1 at width 2048
			// becomes 0.1 * 2048 / 1024 = 0.2.
			_menuAnchor.relativeOffset.x = _defaultMenuAnchorOffset.x * ScreenResolutionManager.Instance.CurrentResolution.width/1024.0f;
			_menuAnchor.relativeOffset.y = _defaultMenuAnchorOffset.y * ScreenResolutionManager.Instance.CurrentResolution.height/768.0f;
		}
	}
	#endregion

	#region Buttons handlers
	public void ScoreButtonClickHandler()
	{
	}

	public void OptionsClickHandler()
	{
        MessageBoxManager.Instance.ShowSettings(GlobalModes.Menu);
	}
	
	public void AchivesClickHandler()
	{
        MessageBoxManager.Instance.ShowSettings(GlobalModes.Menu);
	}	
	

	public void PlayButtonClick()
	{
		// FirstPlay reads as true when unset. It is cleared and the intro comics play, with
		// LevelSelectPanel saved as the panel to return to.
		if (ProfileManager.Instance.Profile.Get("FirstPlay",true))
		{
			ProfileManager.Instance.Profile.Set("FirstPlay",false);
            LevelManager.Instance.SavePanelState = "LevelSelectPanel";
            LevelManager.Instance.StartComics("ComicsIntro");
		}
		else
			_panel.Manager.StartSetCurrentPanel("LevelSelectPanel","PlayMenuPanel");
	}

	public void ExitClickHandler()
	{
		int button = MessageBoxManager.Instance.Show(
			Localization.instance.Get("#EXIT_TITLE"), 
			Localization.instance.Get("#EXIT_MESSAGE"),
			Localization.instance.Get("#CANCEL"),
			null,
			Localization.instance.Get("#EXIT"),
			DialogExitHandler,
            false
			);		
		// Styles the returned button of the exit box; the flags are passed straight to
		// SetRedButtonMSBox.
		MessageBoxManager.Instance.SetRedButtonMSBox(button,false,false,true);
	}
	
	private void DialogExitHandler(object sender, ResultEventArgs e)
	{
		// ButtonRight is Exit. With LoginTypes.Steam, the Steam API proxy is shut down before
		// quitting.
		if (e.ClikedButton == "ButtonRight")
        {
            if (ProfileManager.LoginType == LoginTypes.Steam && SteamAPIProxy.Instance != null)
            {
                SteamAPIProxy.Instance.Shutdown();
            }
			Application.Quit ();
        }
	}
    #endregion
    public void FBShareClickHandler()
    {
        // Fullscreen is toggled off through the global event before the hosting web page's share
        // function is called through ExternalCall.
        if (Screen.fullScreen)
            GlobalEventManager.Instance.InvokeEventHandlers(GlobalEvents.TOGGLE_FULLSCREEN, this, new GlobalEventsArgs());
        Application.ExternalCall("addShareFb", "hoobabooba");
    }
    public void TWShareClickHandler()
    {
        if (Screen.fullScreen)
            GlobalEventManager.Instance.InvokeEventHandlers(GlobalEvents.TOGGLE_FULLSCREEN, this, new GlobalEventsArgs());
        Application.ExternalCall("addShareTw", "hoobabooba");
    }

	void OnDestroy ()
	{
		if (ScreenResolutionManager.Instance != null) ScreenResolutionManager.Instance.ChangedResolution -= Handle_screenResolutionChange;
	}
}
