/*
 * Drives a camera hint: showing it activates the notification, looks up the scene object named by
 * the hint setting and asks CameraManager to focus on its GameEntity. Focus completion is reported
 * through onCameraFocusEvent. The handler subscribes only when focusing starts and unsubscribes
 * once the camera reports it is no longer focused. Dismiss also unsubscribes and unfocuses the
 * camera.
 */
using UnityEngine;
using System;

public class CameraHintNotificationEntity : NotificationEntity
{
	private GameEntity  _ownerEntity;
	
	public CameraHintNotificationEntity() : base()
	{ }
	
	public HintSL setting
	{
		get
		{
			return (HintSL)_setting;
		}
	}
	
	public override void Awake()
	{
		base.Awake();
	}
	
	public override void InitializeWithNotificationSL(NotificationSL settings)
	{
		if(settings == null)
		{
			return;
		}
		
		// A null setting is ignored, so any earlier _setting stays in place.
		_setting = (HintSL)settings;
	}

	public override bool Show()
	{
		base.Show();
		
		Activate();
		
		// An empty snapObject, or a name that finds no object, still returns true without moving
		// the camera; false comes only when the object exists but has no GameEntity.
		if(!String.IsNullOrEmpty(setting.snapObject))
		{
			GameObject go = GameObject.Find(setting.snapObject);
			if(null != go)
			{
				GameEntity ge = go.GetComponent<GameEntity>();
				if(null != ge)
				{
					ShowWithOwner(ge);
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
		// The owner is stored, and the camera moved, only when the owner's transform and the
		// CameraManager singleton both exist; otherwise the call does nothing.
		if(null != ownerEntity.info.transform && null != CameraManager.Instance)
		{
			_ownerEntity = ownerEntity;
			
			RunNotifyAnimation();
		}
	}	
	
	public override void Dismiss()
	{
		if(null != CameraManager.Instance)
		{
			CameraManager.Instance.onCameraFocusEvent -= OnCameraFocusEventDone;
			CameraManager.Instance.Unfocus();
		}
		
		base.Dismiss();
	}

	public override void Deactivate()
	{
		GameObject.Destroy(this.info.gameObject);
	}
	
	public void OnCameraFocusEventDone (object sender, System.EventArgs e)
	{
		// This handler is also raised when focusing starts, so the tween counts as done only once
		// the camera is no longer focused, after Unfocus.
		if(!CameraManager.Instance.Focused)
		{
			_tweenCompleted = true;
			CameraManager.Instance.onCameraFocusEvent -= OnCameraFocusEventDone;
		}
	}
	
	protected override void RunNotifyAnimation()
	{
		if(null != _ownerEntity)
		{
			CameraManager.Instance.FocusOnEntity(_ownerEntity);
			CameraManager.Instance.onCameraFocusEvent += OnCameraFocusEventDone;
		}
	}
}
