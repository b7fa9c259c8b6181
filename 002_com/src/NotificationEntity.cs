/*
 * Drives a pop-up notification in NGUI that is placed over a point or object in the game world.
 * Callers first pass a NotificationSL to InitializeWithNotificationSL, then call one of the Show
 * methods. ShowAtPosition projects the world point into the UI camera and calls Activate, which
 * may pause the game and lock input, and then starts ActivateCoroutine. ActivateCoroutine fills in
 * the text and icon, waits, and runs the tweens. OnTweenComplete then sets up dismissal by button,
 * by tapping the screen, by timer or right away. Dismiss undoes the pause and lock and raises
 * onNotificationDismiss, and Deactivate resets the shared state so the entity can be reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.utils;

public class NotificationEntity : GameEntity
{
    // public vars
    public bool	follow = false;
    public bool	billboard = false;
    public float showDuration = 0.0f;
    public Vector3 startOffset = Vector3.zero;
    public Vector3 endOffset = Vector3.zero;
    /// <summary>
    /// Copied into _offset only by ShowWithOwner(owner, true). It then shifts the first two vector3
    /// tweens for one showing.
    /// </summary>
    public Vector3 offset = new Vector3( 0.0f, 30.0f, -10.0f );
    public float floatHeight = 0.0f;
    public iTween.EaseType easeType = iTween.EaseType.linear;
    public float delayBeforeShow;

    protected DialogSL _parentDialog;
    protected Transform _followTransform;
    protected UISprite _icon;
    protected UILabel _text;
    protected string _notificationType;
    protected string _appendNotificationString;
    protected UIButtonMessage _dismissButton;
    protected UIButtonMessage _blockerButton;
    protected UILabel _continueLabel;
    protected NotificationSL _setting;
    /// <summary>
    /// Set to false by Show and to true by OnTweenComplete. Dismiss does nothing until it is true,
    /// so an early tap cannot cut the animation short.
    /// </summary>
    protected bool _tweenCompleted;
    protected float _showTimer;
    /// <summary>
    /// Auto-dismiss time taken from the settings, counted in unscaled seconds. Zero means no timer,
    /// and OnTweenComplete then picks a manual or immediate dismissal instead.
    /// </summary>
    protected float _showTime;
	protected UITweenContainer			_tweenContainer;
	/// <summary>
	/// The game state recorded after the TalkNotification play state is set and before the game is
	/// paused. Dismiss uses it to decide whether to resume.
	/// </summary>
	GameStates                          currentGameState;
    private Camera _gameCamera;
    private Camera _uiCamera;
    protected Transform _hud;
    protected Transform _notificationsContainer;
	protected Transform					_gameNotificationsContainer;
    /// <summary>
    /// Offset applied to the tween endpoints for the current showing only. It is added in
    /// ShowAtPosition, subtracted in OnTweenComplete, and zeroed in Deactivate.
    /// </summary>
    protected Vector3 _offset = Vector3.zero;
	protected BaseSoundMediator 			_notificationVoice;

    // events 
    public event EventHandler onNotificationDismiss;

    public DialogSL parentDialog {
        get {
            return _parentDialog;
        }
        set {
            _parentDialog = value;
        }
    }

    public string notificationType {
        get {
            return _notificationType;
        }
        set {
            _notificationType = value;
        }
    }

    public NotificationSL setting {
        get {
            return _setting;
        }
    }

    public bool tweenCompleted {
        get {
            return _tweenCompleted;
        }
    }

    /// <summary>
    /// Finds the containers and child widgets by name and hides the dismiss and blocker buttons. It
    /// subscribes OnTweenComplete to the tween container and ends by deactivating, so the
    /// notification starts hidden and reset.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        _hud = GameObject.Find("UINotifications").transform;
        _gameNotificationsContainer = GameObject.Find( "GameSceneNotifications" ).transform;
        _notificationsContainer = GameObject.Find( "_Notifications" ).transform;
        // The UI camera is the one that renders this entity's layer. Together with the game
        // camera, it turns world positions into HUD positions.
        _uiCamera = NGUITools.FindCameraForLayer( info.gameObject.layer );
        _tweenContainer = GetComponent<UITweenContainer>();
        if (null != _tweenContainer)
        {
            _tweenContainer.AllTweensFinished += OnTweenComplete;
        }

        Transform dismissButtonTransform = SearchForGameObject(info.transform, "DismissButton");
        Transform closeButtonTransform = SearchForGameObject( info.transform, "CloseButton" );
        Transform blockerButtonTransform = SearchForGameObject( info.transform, "BlockerButton" );

        if (null != dismissButtonTransform)
        {
            _dismissButton = dismissButtonTransform.GetComponent<UIButtonMessage>();
            if (null != _dismissButton)
            {
                _dismissButton.gameObject.SetActiveRecursively(false);
            }
        }

        if ( null != blockerButtonTransform )
        {
            _blockerButton = blockerButtonTransform.GetComponent<UIButtonMessage>();
            _blockerButton.gameObject.SetActiveRecursively( false );
        }

        Transform iconTransform = SearchForGameObject(info.transform, "Icon");
        if (null != iconTransform)
        {
            _icon = iconTransform.GetComponentInChildren<UISprite>();
        }

        Transform textTransform = SearchForGameObject(info.transform, "Text");
        if (null != textTransform)
        {
            _text = textTransform.GetComponentInChildren<UILabel>();
        }

        textTransform = SearchForGameObject( info.transform, "ContinueLabel" );
        if ( null != textTransform )
        {
            _continueLabel = textTransform.GetComponentInChildren<UILabel>();
        }

        // The billboard flag is read only here, so changing it after Awake has no effect.
        if (true == billboard)
        {
            info.gameObject.AddComponent<BillboardObject>();
        }

        Deactivate();
    }

    public void Blank()
    {

    }

    /// <summary>
    /// Ignored while the show tween is still running. When it does run, it resumes the game only if
    /// this notification paused it and the game was not already paused before. For example, if the
    /// recorded state was Pause, the game stays paused.
    /// </summary>
    public virtual void Dismiss()
    {
        if (false == _tweenCompleted)
        {
            return;
        }

        if (null != _dismissButton)
        {
            _dismissButton.gameObject.SetActiveRecursively(false);
        }

        // currentGameState is the value Activate recorded before pausing.
        if ( setting.pauseGameOnAppear && currentGameState != GameStates.Pause )
        {
            GameManager.Instance.SetState( GameStates.Resume, System.EventArgs.Empty );
        }

        if (null != CameraManager.Instance && !setting.dontLock)
        {
            CameraManager.Instance.mouseEnabled = true;
        }

        if (null != onNotificationDismiss)
        {
            onNotificationDismiss(this, System.EventArgs.Empty);
        }

        // Deactivate clears onNotificationDismiss, so the handlers above fire once per showing.
        Deactivate();
    }

    public override void Update()
    {
        base.Update();

        // Both the timer and following stop while the game is not in Play, for example while this
        // notification keeps it paused.
        if ( GameManager.Instance.currentGameState != GameStates.Play )
        {
            return;
        }


        if (_showTime > 0.0f)
        {
            // Time.deltaTime is scaled, so dividing by timeScale gives real seconds. At timeScale
            // 2 a 0.0167 s frame reports 0.033, which divides back to 0.0167.
            _showTimer += Time.deltaTime / Time.timeScale;
            if (_showTimer >= _showTime)
            {
                Dismiss();
            }
        }

        if (true == follow && null != _followTransform)
        {
            if (null == _gameCamera)
            {
                _gameCamera = NGUITools.FindCameraForLayer(_followTransform.gameObject.layer);
            }

            // Maps the world point to viewport coordinates in the game camera, then to a world
            // position under the UI camera. Z is flattened so the widget stays in the UI plane.
            Vector3 newPos = _gameCamera.WorldToViewportPoint(_followTransform.position);
            newPos = _uiCamera.ViewportToWorldPoint(newPos);
            newPos.z = 0;
            info.transform.position = newPos;
            info.transform.localPosition = new Vector3(info.transform.localPosition.x, info.transform.localPosition.y, 0);
        }
    }

    /// <summary>
    /// Fires the optional OnActivated global event and configures the full-screen blocker. It may
    /// force tap-to-dismiss, pauses the game if configured, and listens for the Exit state.
    /// </summary>
    public override void Activate()
    {
        base.Activate();

        if ( setting != null && setting.entityEvents != null && setting.entityEvents.GetCount() > 0 )
        {
            GameEntityEventSL activationEvent = setting.entityEvents.GetEventByName( GameEntityEventNames.OnActivated );
            if ( activationEvent != null )
            {	
                GlobalEventManager.Instance.InvokeEventHandlers( activationEvent.text, this, new GlobalEventsArgs( activationEvent.value ) );
            }
        }

        if ( null != _blockerButton )
        {
            if ( !setting.dontLock )
            {
                _blockerButton.gameObject.SetActiveRecursively( true );
                // With an empty function name the blocker only swallows taps. OnTweenComplete
                // later sets it to Dismiss if tap-to-dismiss applies.
                _blockerButton.functionName = string.Empty;
            }
            else
            {
                _blockerButton.gameObject.SetActiveRecursively( false );
            }
        }
        
        // A locking notification without its own dismiss button would otherwise have no way to
        // close, so tap-to-dismiss is switched on. The flag is written into the settings object
        // itself.
        if ( null == _dismissButton && !_setting.dontLock )
        {
            _setting.tapOnScreenDismiss = true;
        }

        if ( null != setting && setting.pauseGameOnAppear == true )
        {
            if ( null != CameraManager.Instance && !setting.dontLock )
            {
                CameraManager.Instance.mouseEnabled = false;
            }
            GameManager.Instance.SetPlayState( GamePlayStates.TalkNotification, System.EventArgs.Empty );
            // Read after SetPlayState and before SetState(Pause), so the state recorded is the one
            // from before the pause.
            currentGameState = GameManager.Instance.currentGameState;
            if ( setting.dontLock )
            {
                GameManager.Instance.SetState( GameStates.Pause, System.EventArgs.Empty );
            }
            else
            {
                GameManager.Instance.SetState( GameStates.Pause, new GamePlayStateEventArgs( GamePlayStates.TalkNotification ) );
            }
        }

        if ( null != _continueLabel )
        {
            _continueLabel.enabled = false;
        }

        // Deactivate removes this handler, so it is attached once per showing.
        GameManager.Instance.onStateChanged += GameStateHasChanged;
    }

    /// <summary>
    /// Returns the entity to its idle state so it can be shown again. It detaches the state
    /// listener and every dismiss handler, clears the text, hides the icon, clears the offset,
    /// suffix and timer, moves back under the _Notifications container, and stops any voice line.
    /// </summary>
    public override void Deactivate()
    {
        if ( null != GameManager.Instance)
        {
            GameManager.Instance.onStateChanged -= GameStateHasChanged;
        }

        onNotificationDismiss = null;
        SetText(" ");
        // "not_blank" is the name SetIcon treats as "hide the icon".
        SetIcon("not_blank");
        _offset = Vector3.zero;
        _appendNotificationString = string.Empty;
        _showTimer = 0.0f;
        if (null != _notificationsContainer)
        {
            info.transform.parent = _notificationsContainer;
        }

        if ( null != _notificationVoice )
        {
            _notificationVoice.Source.Stop();
            _notificationVoice = null;
            AudioManager.Instance.StopPlay2DSound();
        }
        base.Deactivate();
    }

    public virtual bool Show() 
    {
        _tweenCompleted = false;
        return true;
    }

    /// <summary>
    /// With doOffset the public offset is used for this showing. Without it, _offset keeps its
    /// current value, which is zero after Deactivate.
    /// </summary>
    public virtual void ShowWithOwner(GameEntity ownerEntity, bool doOffset)
    {
        if ( doOffset )
        {
            _offset = offset;
        }
        _followTransform = ownerEntity.info.transform;
        ShowWithOwner( ownerEntity );
    }

    /// <summary>
    /// Finds the game camera from the owner's layer only on first use. It then records the owner as
    /// the follow target and shows the notification at the owner's position.
    /// </summary>
    public virtual void ShowWithOwner(GameEntity ownerEntity)
    {
        if ( null == _gameCamera )
        {
            _gameCamera = NGUITools.FindCameraForLayer(ownerEntity.info.gameObject.layer);
        }

        if (null != ownerEntity.info.transform)
        {
            _followTransform = ownerEntity.info.transform;
            ShowAtPosition(ownerEntity.info.transform.position);
        }
    }

    public virtual void ShowWithTransform( Transform ownerTransform )
    {
        if ( null == _gameCamera )
        {
            _gameCamera = NGUITools.FindCameraForLayer(ownerTransform.gameObject.layer);
        }

        if ( null != ownerTransform )
        {
            _followTransform = ownerTransform;
            ShowAtPosition( ownerTransform.position );
        }
    }

    public virtual void InitializeWithNotificationSL(NotificationSL settings)
    {
        if (null == settings)
        {
            return;
        }

        _setting = settings;

        _showTime = _setting.showTimer;
    }

    /// <summary>
    /// Places the notification over spawnPosition and runs the show sequence. The game camera must
    /// already be set, as the ShowWith methods do. For example, with offset (0,30,-10) a tween from
    /// (0,0,0) to (0,50,0) runs from (0,30,-10) to (0,80,-10).
    /// </summary>
    public virtual void ShowAtPosition(Vector3 spawnPosition)
    {
		info.transform.parent = _gameNotificationsContainer;
		info.transform.localPosition = Vector3.zero;
        info.transform.localScale = Vector3.one;
        Vector3 newPos = _gameCamera.WorldToViewportPoint( spawnPosition );
        newPos = _uiCamera.ViewportToWorldPoint(newPos);
        newPos.z = 0;
        info.transform.position = newPos;
        info.transform.localPosition = new Vector3(info.transform.localPosition.x, info.transform.localPosition.y, 0);
        if ( _offset != Vector3.zero && _tweenContainer )
        {
            _tweenContainer.vector3Tweens[0].from += _offset;
            _tweenContainer.vector3Tweens[0].to += _offset;

            _tweenContainer.vector3Tweens[1].from += _offset;
            _tweenContainer.vector3Tweens[1].to += _offset;
        }

        Activate();

        // The coroutine is started only if the object is active, because a coroutine cannot start
        // on an inactive object.
        if ( info.gameObject.active )
        {
            StartCoroutine( ActivateCoroutine() );
        }
    }

    public void FollowEntity(GameEntity followEntity)
    {

    }

    /// <summary>
    /// The suffix is added by SetText, so it must be set before ActivateCoroutine writes the text.
    /// Deactivate clears it.
    /// </summary>
    public void AppendText( string text )
    {
        _appendNotificationString = text;
    }

    /// <summary>
    /// Called through GameManager.onStateChanged, which passes the new state as the sender. Leaving
    /// the game deactivates any notification that is still open.
    /// </summary>
    private void GameStateHasChanged(object state, EventArgs e)
    {
        if ( (GameStates)state == GameStates.Exit )
        {
            Deactivate();
        }
    }

    protected virtual void SetText(string text)
    {
        if (null == _text)
        {
            return;
        }

        if (!string.IsNullOrEmpty(_appendNotificationString))
        {
            text += _appendNotificationString;
        }

        _text.text = text;
    }

    protected virtual void SetIcon(string icon)
    {
        if (null == _icon)
        {
            return;
        }

        // "not_blank" is a sentinel that hides the icon. Any other value becomes the sprite name,
        // and the sprite is resized to its native pixel size.
        if (icon == "not_blank")
        {
            _icon.enabled = false;
        }
        else
        {
            _icon.enabled = true;
            _icon.spriteName = icon;
            _icon.MarkAsChanged();
            _icon.MakePixelPerfect();
        }
    }

    /// <summary>
    /// Hides the dismiss button, plays the sounds, and starts the tweens. Without a tween container
    /// it goes straight to OnTweenComplete, so completion logic always runs.
    /// </summary>
    protected virtual void RunNotifyAnimation()
    {
        if (null != _dismissButton)
        {
            _dismissButton.gameObject.SetActiveRecursively(false);
        }

        PlayNotificationSound();

        if (null != _tweenContainer)
        {
            _tweenContainer.Play(false);
        }
        else
        {
            OnTweenComplete(this, System.EventArgs.Empty);
        }
    }

    /// <summary>
    /// Removes the offset added in ShowAtPosition so the tween endpoints return to their authored
    /// values. It marks the tween done and arms the blocker.
    /// </summary>
    protected virtual void OnTweenComplete(object sender, EventArgs e)
    {
        if ( _offset != Vector3.zero && null != _tweenContainer )
        {
            _tweenContainer.vector3Tweens[0].from -= _offset;
            _tweenContainer.vector3Tweens[0].to -= _offset;

            _tweenContainer.vector3Tweens[1].from -= _offset;
            _tweenContainer.vector3Tweens[1].to -= _offset;
        }

        _tweenCompleted = true;

        if ( null != _blockerButton )
        {
            if ( setting.tapOnScreenDismiss )
            {
                _blockerButton.functionName = "Dismiss";
            }
            else
            {
                _blockerButton.functionName = string.Empty;
            }
        }

        // When there is no timer, a dismiss button is shown if the notification locks input and
        // does not use tap-to-dismiss. Otherwise a tweened notification that does not pause the
        // game dismisses itself at once.
        if (0.0f == _showTime)
        {
            _showTimer = 0.0f;

            if ( null != _dismissButton && !_setting.tapOnScreenDismiss && !setting.dontLock )
            {
                _dismissButton.gameObject.SetActiveRecursively(true);
            }
            else if ( null != _tweenContainer && !setting.pauseGameOnAppear )
            {
                Dismiss();
            }

            if ( null != _continueLabel && !setting.dontLock )
            {
                _continueLabel.enabled = true;
            }
        }
    }

    /// <summary>
    /// Waits one frame, then allows dismissal and shows the dismiss button.
    /// </summary>
    protected virtual IEnumerator ActivateDismissButton()
    {
        yield return null;
        _tweenCompleted = true;
        if (null != _dismissButton)
        {
            _dismissButton.gameObject.SetActiveRecursively(true);
        }
    }

    /// <summary>
    /// The displayed text is never _setting.text itself. A non-empty text only decides whether
    /// locKey, or a fallback key when locKey is empty, is looked up.
    /// </summary>
    public IEnumerator ActivateCoroutine()
    {
        if (!string.IsNullOrEmpty(_setting.text))
        {
            if (!string.IsNullOrEmpty(_setting.locKey))
            {
				SetText(Localization.instance.Get(_setting.locKey));
            }
            else
            {
				SetText(Localization.instance.Get("#NEEDED_LOCALE_KEY"));
            }
        }
        else
        {
            SetText(string.Empty);
        }

        if (!string.IsNullOrEmpty(_setting.icon))
        {
            SetIcon(_setting.icon);
        }
        else
        {
            SetIcon("not_blank");
        }

        // The text and icon are set before this delay, and the animation and sound start after it.
        yield return new WaitForSeconds( delayBeforeShow );

		RunNotifyAnimation();
    }

    /// <summary>
    /// Plays only the first sound effect whose event name is "Activate". The voice clip path is
    /// built from the current level key and the voice source.
    /// </summary>
    protected virtual void PlayNotificationSound()
    {
        if ( null != setting.sfx)
        {
            foreach( GameEntitySFXSL soundEffect in setting.sfx)
            {
                if (soundEffect.eventName.Equals("Activate"))
                {
                    AudioManager.Instance.PlayEvent(soundEffect, null);
                    break;
                }
            }
        }

		if ( null != setting.voicesfx && !String.IsNullOrEmpty(setting.voicesfx.source) )
		{
			_notificationVoice = AudioManager.Instance.Play2DVoice( LevelManager.Instance.CurrentLevelKey + "/" + setting.voicesfx.source, setting.voicesfx.delay );

			// For a timed notification with a loaded voice clip, the show time becomes the clip
			// length, so the notification stays up while the line plays.
			if ( _showTime > 0.0f && null != _notificationVoice && null != _notificationVoice.Source.clip )
			{
				_showTime = _notificationVoice.Source.clip.length;
			}
		}
    }
}
