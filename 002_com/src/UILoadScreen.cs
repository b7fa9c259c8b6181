/*
 * Runs the loading overlay: it shows or hides a background and bar and moves a progress value
 * toward a target by a fixed step on each frame. StartLoadScreen(start, end, ...) shows the
 * screen, sets the progress to start, and stores the target and the per-frame step; Update then
 * advances it until it reaches the target, and OnComplete either leaves the screen up or hides it.
 * The overload without arguments only picks the UI language and the logo sprite. Instance is set
 * in Awake and cleared in OnDestroy, and panels read IsHiden to hold back their activation while
 * the overlay is visible.
 */
using com.fenbenix.td.utils.lobby;
using UnityEngine;

/// <summary>
/// Load screer blackout
/// </summary>
public class UILoadScreen : BaseMediator
{
    public GameObject loadBG;
    public GameObject loadBar;
    public LoaderPanelController loadPanelController;

    public UISprite localizationLogoText;

    public static UILoadScreen Instance { get; private set; }

    /// <summary>
    /// Load screen in progress?
    /// </summary>
    private bool _inProgress;
    public bool InProgress
    {
        get { return _inProgress; }
        set { _inProgress = value; }
    }

    /// <summary>
    /// Load Screen hiden?
    /// </summary>
    public bool IsHiden { get; private set; }

    /// <summary>
    /// Current percentage of progress
    /// </summary>
    public float CurrentProgress
    {
        get
        {
            // Reads 0 when no panel controller is assigned, so callers can query it before setup.
            return null == loadPanelController ? 0f : loadPanelController.ProgressValue;
        }
    }

    private float _end;
    
    private bool _closeAtEnd;

    private float _speed;

    public override void Awake()
    {
        // Save instance
        Instance = this;
        base.Awake();
    }

    /// <summary>
    /// Start loading first values
    /// </summary>
    public void StartLoadScreen()
    {
        // The language is chosen only when none is set yet: a command-line locale comes first,
        // then SteamAPIProxy's language, and then the stored "locale" preference.
        if ( string.IsNullOrEmpty( Localization.instance.currentLanguage ) )
        {
            if (!string.IsNullOrEmpty(CommandLineUtils.FindLocale()))
            {
                Localization.instance.startingLanguage = CommandLineUtils.FindLocale();
                Localization.instance.currentLanguage = CommandLineUtils.FindLocale();
            }
            else
            {
                string language = SteamAPIProxy.Instance.GetCurrentLanguage();
                if ( !string.IsNullOrEmpty( language ) )
                {
                    Localization.instance.startingLanguage = language;
                    Localization.instance.currentLanguage = language;
                }
                else 
                {
                    Localization.instance.startingLanguage = GlobalPreferences.Instance.GetValue( "locale" ).ToString();
                    Localization.instance.currentLanguage = GlobalPreferences.Instance.GetValue( "locale" ).ToString();
                }
            }
        }

        // The label text and the logo are set only when a logo sprite is assigned.
        if ( localizationLogoText != null )
        {
            loadPanelController.LabelText = Localization.instance.Get("#DOWNLOADING");

            if (Localization.instance.currentLanguage == "Russian")
                localizationLogoText.spriteName = "Loading_logo_localtext";
            else
                localizationLogoText.spriteName = "Loading_logo_text_eng";

        }
    }

    /// <summary>
    /// Start loading, loading method in progress
    /// </summary>
    /// <param name="start">Start progress position in percents</param>
    /// <param name="end">End progress position in percents</param>
    /// <param name="frameDuration">Tween time in sec</param>
    /// <param name="updateHints">Update texts?</param>
    /// <param name="closeAtEnd">Hide load screen at end?</param>
    public void StartLoadScreen(float start, float end, string text, int frameDuration, bool updateHints, bool closeAtEnd)
    {
        Show(true);
        loadPanelController.ProgressValue = start;
        _end = end;
        _closeAtEnd = closeAtEnd;
        // Update adds this step once per call, so frameDuration counts frames; for example, start
        // 0, end 100 and frameDuration 50 give 2 per frame and finish after 50 updates.
        _speed = (end - start)/frameDuration;

        // updateHints picks which label setter receives the text.
        if (updateHints)
            loadPanelController.LabelText = text;
        else
            loadPanelController.LabelTextNoTooltip = text;
    }

    public override void Update()
    {
        // InProgress is also set by Show(true), so showing the screen resumes stepping toward the
        // last stored end at the last stored speed.
        if (InProgress)
        {
            float currentTime = loadPanelController.ProgressValue;
            if (currentTime < _end)
            {
                // Clamps the last step so the value never passes the end; with a step of 3 and an
                // end of 100, a value of 99 becomes 100 rather than 102.
                if (currentTime + _speed > _end)
                    currentTime = _end;
                else
                    currentTime = currentTime + _speed;

                loadPanelController.ProgressValue = currentTime;
            }

            // Is load screen at end?
            if (currentTime >= _end)
                OnComplete();
        }
    }

    /// <summary>
    /// Load screen complete!
    /// </summary>
    private void OnComplete()
    {
        InProgress = false;
        // Snaps the progress exactly to the target.
        loadPanelController.ProgressValue = _end;
        if (_closeAtEnd)
            Show(false);
    }

    /// <summary>
    /// Show or hide load screen
    /// </summary>
    public void Show(bool show)
    {
        InProgress = show;
        // IsHiden always holds the inverse of the last Show argument; UIPanelController polls it
        // before it finishes activating.
        IsHiden = !show;
        loadBG.SetActiveRecursively(show);
        loadBar.SetActiveRecursively(show);
    }
    
    void OnDestroy()
    {
        Instance = null;
    }
}
