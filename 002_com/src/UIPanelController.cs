/*
 * Takes one menu panel through activation and deactivation. Each phase raises its event, calls a
 * virtual hook for subclasses, and, when a tween container is assigned, plays it and waits for
 * AllTweensFinished before finishing; without one it finishes at once. Completion of activation is
 * held back while the load screen is visible, by polling in a coroutine. UIPanelManager sets
 * Manager and drives both phases; Back and Close send navigation requests back to it.
 */
using System;
using System.Collections;
using UnityEngine;

public class UIPanelController : BaseMediator
{
    private bool _start;
    /// <summary>
    /// Reference to UIPanelManager.
    /// </summary>
    public UIPanelManager Manager { get; set; }
    public UITweenContainer tweenContainer;
    public bool deactivateOnDismiss;
    public string backPanelName = string.Empty;


    #region Events

    public event EventHandler EventStartActivating;

    public event EventHandler EventActivated;

    public event EventHandler EventStartDeactivating;

    public event EventHandler EventDeactivated;

    public event EventHandler EventStart;
    #endregion

    /// <summary>
    /// Is start method called.
    /// </summary>
    public bool IsStart
    {
        get
        {
            return _start;
        }
    }

    public override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Start panel activating process.
    /// </summary>
    public void StartActivating()
    {
        // With deactivateOnDismiss the object was switched off at startup or at the end of the
        // last deactivation, so it must be reactivated before tweens play.
        if ( deactivateOnDismiss || !gameObject.active )
            gameObject.SetActiveRecursively( true );

        if ( EventStartActivating != null )
            EventStartActivating( this, EventArgs.Empty );

        OnStartActivating();

        if ( tweenContainer != null )
        {
            // The handler subscribes before Play so the finish is caught, and it unsubscribes
            // itself, so each activation completes only once.
            tweenContainer.AllTweensFinished += ActivatingTweensFinished;
            tweenContainer.Play( false );
        }
        else
        {
            Activated();
        }
    }

    public bool IsCurrent
    {
        get
        {
            return Manager != null && Manager.CurrentPanel == this;
        }
    }

    public void StartSetCurrent()
    {
        if ( Manager != null )
            Manager.StartSetCurrentPanel( name );
    }

    private void ActivatingTweensFinished( object sender, EventArgs e )
    {
        if ( tweenContainer != null )
            tweenContainer.AllTweensFinished -= ActivatingTweensFinished;
        Activated();
    }

    private void Activated()
    {
        // While a load screen exists and is shown, EventActivated and OnActivated are deferred;
        // the coroutine calls this method again, which checks once more.
        if ( null != UILoadScreen.Instance && !UILoadScreen.Instance.IsHiden )
        {
            StartCoroutine( WaitForLoadingScreen() );
        }
        else
        {
            if ( EventActivated != null )
                EventActivated( this, EventArgs.Empty );

            OnActivated();
        }
    }

    /// <summary>
    /// Start panel deactivating (and activating next panel) process.
    /// </summary>
    public void StartDeactivating()
    {
        if ( EventStartDeactivating != null )
            EventStartDeactivating( this, EventArgs.Empty );

        OnStartDeactivating();

        if ( tweenContainer != null )
        {
            tweenContainer.AllTweensFinished += DeactivatingTweensFinished;
            tweenContainer.Play( true );
        }
        else
        {
            Deactivated();
        }
    }

    private void DeactivatingTweensFinished( object sender, EventArgs e )
    {
        if ( tweenContainer != null )
            tweenContainer.AllTweensFinished -= DeactivatingTweensFinished;
        Deactivated();
    }

    private void Deactivated()
    {
        if ( EventDeactivated != null )
            EventDeactivated( this, EventArgs.Empty );

        OnDeactivated();

        // The object is hidden only after the listeners and the hook have run.
        if ( deactivateOnDismiss )
            gameObject.SetActiveRecursively( false );
    }

    /// <summary>
    /// Start logic action. (MonoBehaviour.Start)
    /// </summary>
    protected virtual void OnStart()
    {
    }

    protected virtual void OnStartActivating()
    {
    }

    protected virtual void OnActivated()
    {
    }

    protected virtual void OnStartDeactivating()
    {
    }

    protected virtual void OnDeactivated()
    {
    }

    protected IEnumerator WaitForLoadingScreen()
    {
        while ( !UILoadScreen.Instance.IsHiden )
        {
            yield return null;
        }

        Activated();
    }

    public override void Start()
    {
        base.Start();
        // UIPanelManager.Start calls this directly and the engine may call it again, so _start
        // lets the one-time logic run once; base.Start still runs on every call.
        if ( !_start )
        {
            if ( EventStart != null )
                EventStart( this, EventArgs.Empty );
            OnStart();

            // Panels with deactivateOnDismiss start hidden until they are first activated.
            if ( deactivateOnDismiss )
                gameObject.SetActiveRecursively( false );
            _start = true;
        }
    }
    
    public void Back()
    {
        if ( Manager != null )
        {
            // A panel-specific back target wins; otherwise -1, which is out of range, makes the
            // manager clear the current panel.
            if ( !string.IsNullOrEmpty(backPanelName) )
                Manager.StartSetCurrentPanel(backPanelName);
            else
                Manager.StartSetCurrentPanel( -1 );
        }
    }

    public void Close()
    {
        if ( Manager != null )
            Manager.StartSetCurrentPanel( -1 );
    }
    
}
