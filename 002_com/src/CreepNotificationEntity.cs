/*
 * Creep notification: a talk-style entity that shows an enemy icon inside CreepIconsContainer, is
 * tweened up or down the list, and fades as it moves. Awake finds the container and the circle,
 * back and icon sprites. Show parents the entity into the container and starts the activation
 * coroutine. ShiftUp and ShiftDown tween the local position, OnUpdateTween sets the alpha of the
 * four widgets on each update, and ShiftComplete hides the dismiss button once the icon has faded.
 * ResetEntity puts every alpha back to 1.
 */
using System;
using UnityEngine;
using com.fenbenix.td.utils;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.affecting;
using com.fenbenix.td.model;
using com.fenbenix.td.utils.pool;

public class CreepNotificationEntity :  TalkNotificationEntity
{
	public float		punchScale; 
	public float		listHeight; 
	protected Transform	_creepNotificationContainer;
	UISprite _circle;
	UISprite _iconBack;
	UIFXComponent	_uiFXComponent;
	
	public Transform CircleTransform {
		get {
			return _circle.transform;
		}
	}
	
	#region MonoBehaviour methods

	public override void Awake()
	{
		base.Awake();
		
		_creepNotificationContainer = GameObject.Find( "CreepIconsContainer" ).transform;

		Transform enemyIcon = SearchForGameObject( info.transform, "EnemyIcon" );
		if( null != enemyIcon ) 
		{
			_icon = enemyIcon.GetComponent<UISprite>();
		}
		_circle = SearchForGameObject( info.transform , "Circle" ).GetComponent<UISprite>();
		_iconBack = SearchForGameObject( info.transform , "Back" ).GetComponent<UISprite>();

		// Half the screen height is the span over which OnUpdateTween fades an entry from opaque
		// to clear.
		listHeight = Screen.height * 0.5f;
		
		_uiFXComponent = GetComponent<UIFXComponent>();
	}
	#endregion
	
	#region Public methods


	/// <summary>
	/// Show this instance with animation.
	/// </summary>
	public override bool Show()
	{
		// base.Show is not called, so the talk anchors are not used here, and the result is always
		// true.
		Activate();
		
		ShowWithTransform( _creepNotificationContainer ); 
		
		if( info.gameObject.active )
		{
			StartCoroutine( ActivateCoroutine() );
		}

		return true;
	}

	

	public override void Deactivate()
	{
		// Alphas are restored only for an active entry, before the base deactivation.
		if( isActive )
		{
			ResetEntity();
		}
		
		base.Deactivate();
	}

	public override void ResetEntity()
	{
		Color iconAlpha = _circle.color;
		iconAlpha.a = 1;
		_circle.color = iconAlpha;
		
		iconAlpha = _characterName.color;
		iconAlpha.a = 1;
		_characterName.color = iconAlpha;
		
		iconAlpha = _icon.color;
		iconAlpha.a = 1;
		_icon.color = iconAlpha;
		
		iconAlpha = _iconBack.color;
		iconAlpha.a = 1;
		_iconBack.color = iconAlpha;
		
		base.ResetEntity();
	}
			
	#endregion

	#region Protected methods
	protected override void SetIcon( string icon )
	{
		if( null != _icon )
		{
			// "not_blank" is the sentinel for no icon; it hides the sprite.
			if( icon != "not_blank" )
			{
				if( null != WavesManager.Instance )
				{
					if( WavesManager.Instance.CurrentWaveState != null )
					{
						_icon.enabled = true;
						
						// A stored entityType takes priority over the current wave's enemy type,
						// and the choice is written back so later calls keep the same sprite.
						icon = (setting.entityType != null && setting.entityType.Length > 0) ? setting.entityType : WavesManager.Instance.CurrentWaveState.Wave.enemyType;
						
						setting.entityType = icon;
						_icon.spriteName = icon;
					}
					else
					{
						_icon.enabled = true;
						if( setting.entityType != null) icon = setting.entityType;
						_icon.spriteName = icon;
					}
				}
				else
				{
					_icon.enabled = false;
				}
			}
			else
			{
				_icon.enabled = false;
				_icon.spriteName = icon;
			}
		}
	}
	
	/// <summary>
	/// Left empty so the base initialization never writes into the name label.
	/// </summary>
	protected override void SetCharacterName( string text )
	{
	}

	public override void ShowWithTransform( Transform ownerTransform ) 
	{
		info.transform.parent = ownerTransform;
		info.transform.localScale = Vector3.one;
		if( null != _dismissButton ) 
		{
			_dismissButton.gameObject.SetActiveRecursively( true );
		}

	}

	public void ShiftUp()
	{
		// MoveTowards with a step of floatHeight reaches its target exactly, so each shift moves
		// the entry by one floatHeight in local space.
		Vector3 vNewPosition = Vector3.MoveTowards(info.transform.localPosition, info.transform.localPosition + Vector3.up * floatHeight, floatHeight);
		
		// Stopping the running tween first keeps two shifts from driving the same object at once.
		iTween.Stop( info.gameObject );
		
		iTween.MoveTo( info.gameObject, iTween.Hash( "position", vNewPosition,
													"islocal", true,
													"time", showDuration * 0.5f,
													"easeType", easeType,
													"onupdate", "OnUpdateTween",
													"onupdatetarget", gameObject,
													"oncomplete", "ShiftComplete",
													"oncompletetarget", info.gameObject ) );
		
	}

	public void ShiftDown()
	{
		Vector3 vNewPosition = Vector3.MoveTowards(info.transform.localPosition, info.transform.localPosition - Vector3.up * floatHeight, floatHeight);
		
		iTween.Stop( info.gameObject );
		
		iTween.MoveTo( info.gameObject, iTween.Hash( "position", vNewPosition,
													"islocal", true,
													"time", showDuration * 0.5f,
													"easeType", easeType,
													"onupdate", "OnUpdateTween",
													"onupdatetarget", gameObject,
													"oncomplete", "ShiftComplete",
													"oncompletetarget", info.gameObject ) );
		
	}

	public void OnUpdateTween()
	{
		// Alpha is linear in local y and not clamped: with listHeight 300 and floatHeight 50, y 50
		// gives 1, y -100 gives 0.5 and y -250 gives 0.
		float iconAlpha = ( ( listHeight + info.transform.localPosition.y ) - floatHeight ) / listHeight;

		Color tmpColor = _circle.color;
		tmpColor.a = iconAlpha;
		_circle.color = tmpColor;

		tmpColor = _characterName.color;
		tmpColor.a = iconAlpha;
		_characterName.color = tmpColor;
		
		tmpColor = _icon.color;
		tmpColor.a = iconAlpha;
		_icon.color = tmpColor;

		tmpColor = _iconBack.color;
		tmpColor.a = iconAlpha;
		_iconBack.color = tmpColor;
	}
	
	void ShiftComplete()
	{
		#region Dismiss Button

		if( null != _dismissButton )
		{
			// The button is toggled only when its state differs: it is hidden at an icon alpha of
			// 0.1 or less and shown above that.
			if( _icon.color.a <= 0.1f && _dismissButton.gameObject.active )
			{
				_dismissButton.gameObject.SetActiveRecursively( false );
			}
			else if ( _icon.color.a > 0.1f && !_dismissButton.gameObject.active )
			{
				_dismissButton.gameObject.SetActiveRecursively( true );
			}
		}
		
		#endregion
	}

	#endregion

	#region Events

	protected override void OnTweenComplete(object sender, EventArgs e)
	{
		base.OnTweenComplete(sender, e);


		// After the base handling, the UI effect component is triggered.
		_uiFXComponent.OnAction();


	}
	#endregion

}
