/*
 * Hint pinned to a GUI element. Show finds a deck card or HUD element named by the settings and
 * reparents the hint onto it, and the hint counts as complete at once because RunNotifyAnimation
 * skips the tween. Deactivate moves the hint back to the notifications container.
 */
using System;
using UnityEngine;
using com.fenbenix.td.utils;
using com.fenbenix.td.logic;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.affecting;
using com.fenbenix.td.affecting.modifiers;

public class GUIHintNotificationEntity : MapHintNotificationEntity
{
	public	HintSL			setting { get { return (HintSL)_setting; } }

	public override void Awake()
	{
		base.Awake();

	}

	public override void InitializeWithNotificationSL(NotificationSL settings)
	{
		if( null == settings ) return;

		// Unlike the map hint, initialization activates the entity straight away.
		_setting = (HintSL)settings;
		
		Activate();
	}


	public override bool Show()
	{
		// Cleared here and set again only by OnTweenComplete.
		_tweenCompleted = false;
		
		Activate();
		
		if( !string.IsNullOrEmpty( setting.snapObject ) )
		{
			Transform snap = null;

			switch( setting.snapObject )
			{
				case "Magic":
				case "Enchant":
				case "Tower":
					if( null != NotificationManager.Instance && NotificationManager.Instance.DeckController ) 
					{
						foreach( SessionDeckUIPanelController deck in NotificationManager.Instance.DeckController.DeckList )
						{
							foreach( SessionDeckCardUIButton card in deck.DeckCards )
							{
								// Only cards that are not blocked, locked or disabled, and whose
								// key text equals snapObjectName, qualify; there is no break, so
								// the last match in the last deck wins.
								if( null != card && null != card.cardItem && card.currentState != StateEnum.Blocked && card.currentState != StateEnum.Locked && card.currentState != StateEnum.Disabled && card.cardItem.Key.ToString() == setting.snapObjectName )
								{
									snap = card.transform;
								}
							}
						}
					}
					break;
				case "HUD":
					if( NotificationManager.Instance.hudElements.ContainsKey( setting.snapObjectName ) )
					{
						NotificationManager.Instance.hudElements.TryGetValue( setting.snapObjectName, out snap );
					}
					break;
			}
			
			// An unknown snapObject type, or no matching element, leaves snap null and reports
			// failure; an empty snapObject returns true without placing the hint.
			if( null != snap )
			{
				ShowWithTransform( snap );
			}
			else
			{
				return false;
			}
		}


		return true;
	}

	public override void Deactivate()
	{
		info.transform.parent = _notificationsContainer;
		
		base.Deactivate();
	}

	public override void ShowWithTransform( Transform ownerTransform ) 
	{
		info.transform.parent = ownerTransform;
		// Sits at the owner's origin, one unit back on local z.
		info.transform.localPosition = new Vector3( 0.0f, 0.0f, -1.0f );
		info.transform.localScale = Vector3.one;
		
		if( null != ownerTransform )
		{
			ShowAtPosition( ownerTransform.TransformPoint( ownerTransform.position ) );
		}
	}

	public override void ShowAtPosition(Vector3 spawnPosition)
	{
		// The position argument is ignored; placement comes from the parenting done in
		// ShowWithTransform.
		Activate();
		
		if(info.gameObject.active)
		{
			StartCoroutine(ActivateCoroutine());
		}
	}

	protected override void RunNotifyAnimation()
	{
		object sender = null;
		
		OnTweenComplete( sender , EventArgs.Empty );
	}


	protected override void OnTweenComplete( object sender , EventArgs e )
	{
		_tweenCompleted = true;
	}


}
