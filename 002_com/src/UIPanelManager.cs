/*
 * Switches which panel in a fixed array is current, one transition at a time. A request
 * deactivates the current panel, OnPanelDeactivate then shifts NextPanel into CurrentPanel
 * (keeping the old one as PrevPanel) and activates it, and OnPanelActivate ends the transition.
 * When waitTweensFinished is set and a panel has a tween container, each step waits for that
 * container's AllTweensFinished; otherwise the steps run straight through within one call. The
 * Changing flag rejects requests made during a transition, and StartChanging, CurrentPanelChanged
 * and StopChanging report the stages to listeners such as the tab control. Each non-null target
 * also asks a Menu3DCameraManager, found by object name, to fly to the panel's name.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class UIPanelManager : MonoBehaviour
{
    private int _currentPanelIndex = -1;

    public UIPanelController[] panels;

    public bool waitTweensFinished = true;

    public int initPanelIndex;

    #region Events

    public event EventHandler StartChanging;

    public event EventHandler CurrentPanelChanged;

    public event EventHandler StopChanging;

    #endregion

    /// <summary>
    /// Get selected panel index.
    /// </summary>
    public int CurrentPanelIndex
    {
        get
        {
            return _currentPanelIndex;
        }
    }

    /// <summary>
    /// Get next selected panel.
    /// </summary>
    public UIPanelController NextPanel { get; private set; }

    /// <summary>
    /// Get selected panel.
    /// </summary>
    public UIPanelController CurrentPanel { get; private set; }

    /// <summary>
    /// Get previous panel.
    /// </summary>
    public UIPanelController PrevPanel { get; private set; }

    public bool Changing { get; private set; }
    
    

    #region Methods

    public void StartSetCurrentPanel( int index )
    {
        if ( panels != null)
        {
            // Any out-of-range index, such as -1 from Back or Close, deactivates the current panel
            // and activates none; only a valid index updates _currentPanelIndex, and the
            // name-based overloads never touch it.
            if ( index < 0 || index >= panels.Length )
            {
                StartSetCurrentPanel( (UIPanelController) null );
            }
            else
            {
                _currentPanelIndex = index;
                StartSetCurrentPanel( panels[index] );
            }
        }
    }
    
    public void StartSetCurrentPanel( string panelName, string backPanelName )
    {
        if ( panels != null )
        {
            // Takes the first panel whose GameObject name matches; if there is no match, the
            // result is null and behaves like closing.
            UIPanelController panel = panels.FirstOrDefault( p => p.gameObject.name == panelName );
            if ( panel != null && !string.IsNullOrEmpty(backPanelName) )
            {
                // Stored on the panel, so a later Back on that panel returns here; an empty value
                // leaves any earlier target in place.
                panel.backPanelName = backPanelName;
            }
            StartSetCurrentPanel( panel );
        }
    }

    public void StartSetCurrentPanel( string panelName )
    {
        StartSetCurrentPanel( panelName, null );
    }
        
 
    /// <summary>
    /// Set current panel.
    /// </summary>
    /// <param name="panel">new current panel.</param>
    private void StartSetCurrentPanel( UIPanelController panel )
    {
        // Requests during a transition are dropped, not queued.
        if ( Changing )
            return;

        Changing = true;

        NextPanel = panel;
        if ( panel != null )
        {
            // The camera manager is looked up once and cached; if it is not found, no flight
            // happens and the lookup repeats on the next request.
            if ( camManager == null )
            {
                GameObject camMObj = GameObject.Find( "Menu3DCameraManager" );
                if ( camMObj != null )
                {
                    camManager = camMObj.GetComponent<Menu3DCameraManager>();
                    camManager.CameraFly( panel.gameObject.name );
                }
            }
            else
            {
                camManager.CameraFly( panel.gameObject.name );
            }
        }


        if ( StartChanging != null )
            StartChanging( this, EventArgs.Empty );

        if ( CurrentPanel != null )
        {
            // Subscribing before StartDeactivating ensures the finish event is not missed; the
            // panel's own handler on the same container fires as well.
            if ( CurrentPanel.tweenContainer != null && waitTweensFinished )
                CurrentPanel.tweenContainer.AllTweensFinished += OnPanelDeactivate;

            CurrentPanel.StartDeactivating();

            // Without a wait, the next step runs immediately, inside this call.
            if ( CurrentPanel.tweenContainer == null || !waitTweensFinished )
                OnPanelDeactivate( null, EventArgs.Empty );
        }
        else
        {
            OnPanelDeactivate( null, EventArgs.Empty );
        }
    }

    private void OnPanelDeactivate( object sender, EventArgs e )
    {
        // CurrentPanel is still the outgoing panel here, so this detaches the handler added for
        // its deactivation.
        if ( CurrentPanel != null && CurrentPanel.tweenContainer != null )
            CurrentPanel.tweenContainer.AllTweensFinished -= OnPanelDeactivate;

        PrevPanel = CurrentPanel;
        CurrentPanel = NextPanel;
        NextPanel = null;

        // Selecting the panel that is already current replays deactivation and activation but
        // raises no change event.
        if ( PrevPanel != CurrentPanel && CurrentPanelChanged != null )
            CurrentPanelChanged( this, EventArgs.Empty );

        if ( CurrentPanel != null )
        {
            if ( CurrentPanel.tweenContainer != null && waitTweensFinished )
                CurrentPanel.tweenContainer.AllTweensFinished += OnPanelActivate;

            CurrentPanel.StartActivating();

            if ( CurrentPanel.tweenContainer == null || !waitTweensFinished )
                OnPanelActivate( null, EventArgs.Empty );
        }
        else
        {
            OnPanelActivate( null, EventArgs.Empty );
        }
    }

    private void OnPanelActivate( object sender, EventArgs e )
    {
        if ( CurrentPanel != null && CurrentPanel.tweenContainer != null )
            CurrentPanel.tweenContainer.AllTweensFinished -= OnPanelActivate;

        // Changing is cleared only here, so new requests are accepted only after activation has
        // completed.
        Changing = false;

        if ( StopChanging != null )
            StopChanging( this, EventArgs.Empty );
    }

    /// <summary>
    /// The engine runs this as a coroutine: every panel gets its manager and runs its start logic
    /// first, and the initial panel is selected one frame later.
    /// </summary>
    public IEnumerator Start()
    {
        if ( panels != null )
        {
            foreach ( UIPanelController panel in panels )
            {
                panel.Manager = this;
                panel.Start();
            }
        }
        yield return null;
        _currentPanelIndex = initPanelIndex;
        StartSetCurrentPanel( initPanelIndex );
        yield return null;
    }

    /// <summary>
    /// Find index of panel by name.
    /// </summary>
    public int GetPanelIndexByName( string panelName )
    {
        if ( panels != null && panels.Length > 0 )
        {
            for ( int i = 0; i < panels.Length; i++ )
            {
                if ( panels[i].gameObject.name == panelName )
                    return i;
            }
        }

        // -1 means not found, which StartSetCurrentPanel(int) treats as no panel.
        return -1;
    }

    public void Back()
    {
        if ( CurrentPanel != null )
        {
            // The tutorial trigger fires only when there is a current panel to go back from.
            TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "BackButton");
            CurrentPanel.Back();
        }
    }

    public void SetDefaultPanel()
    {
        TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "ExitButton");
        _currentPanelIndex = initPanelIndex;
        StartSetCurrentPanel( initPanelIndex );
    }
    #endregion
    private Menu3DCameraManager camManager;
}
