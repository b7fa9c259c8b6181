/*
 * Dialog or warning notification with an optional character name, icon and close button, plus a
 * list of dependent hints it waits for and dismisses. InitializeWithNotificationSL fills in the
 * name and icon from the settings. Show parents the entity under the warnings or dialogs anchor
 * and starts activation, and ActivateDismissButton shows the dismiss button only after every
 * dependent hint has finished its tween. Dismiss is refused until then.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using com.fenbenix.td.utils;
using com.fenbenix.td.logic;
using com.fenbenix.td.core;
using com.fenbenix.td.model;

public class TalkNotificationEntity : NotificationEntity
{
	public HelperController viewController;
	
	public	TalkSL		setting 
	{ get { return (TalkSL)_setting; } }
	
	private List<NotificationEntity> _dependentHints;
	public List<NotificationEntity> dependentHints 
	{
		get { return _dependentHints; }
		set { _dependentHints = value; }
	}
	
	private Transform _dialogsAnchor; 
	private Transform _warningsAnchor; 
	
	protected UISprite 					_characterIcon;
	protected UILabel 					_characterName;
	protected Collider					_closeButtonCollider;
	
	
	public override void Awake()
	{
		base.Awake();
		
		_dialogsAnchor = GameObject.Find( "UINotifications" ).transform;
		_warningsAnchor = GameObject.Find( "WarningsAnchor" ).transform;

		Transform closeButton = SearchForGameObject(info.transform, "CloseButton");
		if(null != closeButton)
		{
			_closeButtonCollider = closeButton.GetComponent<Collider>();
		}
		
		Transform characterName = SearchForGameObject(info.transform, "CharacterName");
		if(null != characterName)
		{
			_characterName = characterName.GetComponent<UILabel>();
		}
		
		Transform characterIcon = SearchForGameObject(info.transform, "CharacterIcon");
		if(null != characterIcon)
		{
			_characterIcon = characterIcon.GetComponent<UISprite>();
		}
		
		_dependentHints = new List<NotificationEntity>();
	}
	
	public override bool Show()
	{

		base.Show();
		
		if( setting.prefab == "warningNotification" )
		{
			info.transform.parent = _warningsAnchor;
		}
		else
		{
			info.transform.parent = _dialogsAnchor;
		}
		
		// Each Show resets the position to the anchor's origin at local z -5 and the scale to one.
		info.transform.localPosition = new Vector3( 0.0f , 0.0f , -5.0f );
		info.transform.localScale = Vector3.one;
		
		Activate();

		
		if( info.gameObject.active )
		{
			StartCoroutine( ActivateCoroutine() );
		}
		
		return true;
	}

	
	public override void InitializeWithNotificationSL(NotificationSL settings)
	{
		if( null == settings ) return;
		
		base.InitializeWithNotificationSL(settings);
		
		_setting = (TalkSL)settings;
		
		if( !string.IsNullOrEmpty( setting.characterName ) )
		{
			// The name is a localization key; without one, the label is cleared.
			SetCharacterName( Localization.instance.Get ( setting.characterName ) );
		}
		else
		{
			SetCharacterName( string.Empty );
		}
		
		if( !string.IsNullOrEmpty( setting.characterIcon ) )
		{
			SetCharacterIcon( setting.characterIcon );
		}
		else
		{
			// "not_blank" is the sentinel that hides the icon, so a missing icon hides the widget
			// instead of keeping an old sprite.
			SetCharacterIcon( "not_blank" );
		}
		
	}
	
	protected virtual void SetCharacterIcon( string icon )
	{
		if( null == _characterIcon ) return;
		
		if( icon == "not_blank" )
		{
			_characterIcon.enabled = false;
		}
		else
		{
			_characterIcon.enabled = true;
			_characterIcon.spriteName = icon;
			_characterIcon.MarkAsChanged();
			_characterIcon.MakePixelPerfect();
		}
	}
	
	
	public override void Dismiss()
	{
		// Dismiss does nothing until the tween, or the wait in ActivateDismissButton, has set
		// _tweenCompleted.
		if ( !_tweenCompleted ) return;

		foreach( NotificationEntity hintEntity in _dependentHints )
		{
			// Only active hints with no game-state or play-state trigger of their own are
			// dismissed along with the dialog.
			if( hintEntity.setting.dismissOnGameState == GameStates.None && hintEntity.setting.dismissOnPlayState == GamePlayStates.None && hintEntity.isActive )
			{
				hintEntity.Dismiss();
			}
		}

		info.transform.parent = _notificationsContainer;

		base.Dismiss();
	}
	
	/// <summary>
	/// A fresh list is assigned instead of clearing the old one, so a list set through
	/// dependentHints is not emptied.
	/// </summary>
	public override void Deactivate()
	{
		//Special dependent hints
		_dependentHints = new List<NotificationEntity>();

		base.Deactivate();
	}
	
	protected virtual void SetCharacterName( string text )
	{
		if( null != _characterName )
		{
			_characterName.text = text;
		}
	}
	
	protected override IEnumerator ActivateDismissButton()
	{
		// Checks all dependent hints once per frame, yielding at least once, and only then marks
		// this entity complete and shows the dismiss button; with no dependent hints, this happens
		// at once.
		if( dependentHints.Count > 0 )
		{
			bool AllHintsCompleted = true;
			
			do
			{
				AllHintsCompleted = true;
				
				for( int i = 0 ; i < dependentHints.Count ; ++i )
				{
					if( !dependentHints[i].tweenCompleted ) 
					{
						AllHintsCompleted = false;
						break;
					}
				}
				yield return null;
				
			} while ( !AllHintsCompleted );
			
			_tweenCompleted = true;
			
			if( null != _dismissButton )
			{
				_dismissButton.gameObject.SetActiveRecursively( true );
			}
		}
		else
		{
			_tweenCompleted = true;

			if( null != _dismissButton )
			{
				_dismissButton.gameObject.SetActiveRecursively( true );
			}
		}
	}

	protected override void RunNotifyAnimation()
	{
		base.RunNotifyAnimation();
	}

	#region EventHandlers
	protected override void OnTweenComplete(object sender, EventArgs e)
	{
		base.OnTweenComplete(sender, e);
		
		if( null != viewController )
		{
			viewController.CompleteTween();
		}
		
		if( null != _closeButtonCollider )
		{
			// The close button's collider is enabled only when a timer is set and tapping the
			// screen does not dismiss.
			if( !setting.tapOnScreenDismiss && setting.showTimer > 0 )
			{
				_closeButtonCollider.enabled = true;
			}
			else
			{	
				_closeButtonCollider.enabled = false;
			}
		}
	}
	#endregion
}
