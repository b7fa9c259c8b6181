/*
 * Hint placed in the world beside a game object found by name. Show looks up settings.snapObject,
 * places the hint at the entity's position plus offset and starts the activation coroutine; the
 * tween counts as complete immediately.
 */
using System;
using UnityEngine;
using com.fenbenix.td.utils;
using com.fenbenix.td.logic;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.affecting;
using com.fenbenix.td.affecting.modifiers;

public class MapHintNotificationEntity : NotificationEntity
{
	public HintSL setting { get { return (HintSL)_setting; } }
	
	public override void InitializeWithNotificationSL(NotificationSL settings)
	{
		if( null == settings ) return;
		
		_setting = (HintSL)settings;
	}
	
	public override bool Show()
	{
		base.Show();
		
		Activate();
		
		if( !string.IsNullOrEmpty( setting.snapObject ) )
		{
			GameObject snap = GameObject.Find( setting.snapObject );
			// A named object without a GameEntity fails, but a name that finds nothing still
			// returns true, with the hint unplaced.
			if( null != snap )
			{
				GameEntity gameEntity = snap.GetComponent<GameEntity>();
				
				if( null != gameEntity )
				{
					ShowWithOwner( gameEntity );
				}
				else
				{
					return false;
				}
			}
		}

		return true;
	}

	public override void ShowWithOwner(GameEntity ownerEntity)
	{
		if( null != ownerEntity.info.transform )
		{
			ShowAtPosition(ownerEntity.info.transform.position + offset);
		}
	}
	
	public override void ShowAtPosition( Vector3 spawnPosition )
	{
		info.transform.position = spawnPosition;
		
		// _offset, when non-zero, is added on top of the given position.
		if( _offset != Vector3.zero ) info.transform.position += _offset;
		
		Activate();
		
		if( info.gameObject.active )
		{
			StartCoroutine( ActivateCoroutine() );
		}
	}
	
	
	protected override void RunNotifyAnimation()
	{
		OnTweenComplete( this , EventArgs.Empty );
	}
	
	
	protected override void OnTweenComplete( object sender , EventArgs e )
	{
		_tweenCompleted = true;
	}
}
