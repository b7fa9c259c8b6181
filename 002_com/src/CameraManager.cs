using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The level session's camera: its default view (turned by the map's default angle), focusing
/// on an entity and back, the cutscene camera animations and the console's free camera.
/// </summary>
public class CameraManager : BaseMediator
{
	/// <summary>
	/// Seconds the camera takes to fly to a focused entity and back.
	/// </summary>
	public float focusTime = 0.5f;

	/// <summary>
	/// Seconds the camera stays on a focused entity before it flies back.
	/// </summary>
	public float focusHoldTime = 2.0f;

	/// <summary>
	/// Distance from which the camera looks at a focused entity, along its default view.
	/// </summary>
	public float focusDistance = 150f;

	private static CameraManager s_Instance;

	private Vector3 _defaultPosition;
	private Quaternion _defaultRotation;
	private bool _focused;
	private Coroutine _focusRoutine;

	/// <summary>
	/// Player's mouse control of the camera; notifications turn it off while they show.
	/// </summary>
	public bool mouseEnabled = true;

	/// <summary>
	/// Raised when the camera has arrived at a focused entity and when it is back; sender is the
	/// CameraManager.
	/// </summary>
	public event EventHandler onCameraFocusEvent;

	public static CameraManager Instance
	{
		get { return s_Instance; }
	}

	public FreeCameraController FreeCamera { get; private set; }

	public bool Focused
	{
		get { return _focused; }
	}

	public override void Awake()
	{
		base.Awake();
		s_Instance = this;

		FreeCamera = GetComponent<FreeCameraController>();
		if (null == FreeCamera)
			FreeCamera = gameObject.AddComponent<FreeCameraController>();
		FreeCamera.enabled = false;
	}

	public override void Start()
	{
		base.Start();

		float angle = 0;
		if (null != MapManager.Instance && null != MapManager.Instance.map && null != MapManager.Instance.map.mainCamera
			&& null != MapManager.Instance.map.mainCamera.controller)
		{
			angle = MapManager.Instance.map.mainCamera.controller.defaultAngle;
		}

		// The default view is turned around the field's centre (the origin) by the map's angle.
		Quaternion turn = Quaternion.Euler(0, angle, 0);
		_defaultPosition = turn * transform.position;
		_defaultRotation = turn * transform.rotation;
		ResetToDefault();
	}

	public void OnDestroy()
	{
		if (s_Instance == this)
			s_Instance = null;
	}

	/// <summary>
	/// Back to the default view at once.
	/// </summary>
	public void ResetToDefault()
	{
		StopFocus();
		_focused = false;
		transform.position = _defaultPosition;
		transform.rotation = _defaultRotation;
	}

	/// <summary>
	/// Flies to the entity, raises onCameraFocusEvent, stays focusHoldTime, flies back and raises
	/// it again.
	/// </summary>
	public void FocusOnEntity(GameEntity entity)
	{
		if (null == entity || null == entity.info.transform)
			return;

		StopFocus();
		Vector3 target = entity.info.transform.position - (_defaultRotation * Vector3.forward) * focusDistance;
		_focusRoutine = StartCoroutine(FocusRoutine(target));
	}

	/// <summary>
	/// Flies back to the default view and raises onCameraFocusEvent.
	/// </summary>
	public void Unfocus()
	{
		StopFocus();
		_focusRoutine = StartCoroutine(UnfocusRoutine());
	}

	private void StopFocus()
	{
		if (null != _focusRoutine)
		{
			StopCoroutine(_focusRoutine);
			_focusRoutine = null;
		}
	}

	private IEnumerator FocusRoutine(Vector3 target)
	{
		yield return Fly(target);
		_focused = true;
		RaiseFocusEvent();

		yield return new WaitForSeconds(focusHoldTime);
		yield return UnfocusRoutine();
	}

	private IEnumerator UnfocusRoutine()
	{
		yield return Fly(_defaultPosition);
		_focused = false;
		_focusRoutine = null;
		RaiseFocusEvent();
	}

	private IEnumerator Fly(Vector3 target)
	{
		Vector3 from = transform.position;
		float time = 0;
		while (time < focusTime)
		{
			time += Time.deltaTime;
			transform.position = Vector3.Lerp(from, target, Mathf.Clamp01(time / focusTime));
			yield return null;
		}
		transform.position = target;
	}

	private void RaiseFocusEvent()
	{
		EventHandler handler = onCameraFocusEvent;
		if (null != handler)
			handler(this, EventArgs.Empty);
	}

	/// <summary>
	/// Plays the camera's animation clip of that name (a cutscene's camera move).
	/// </summary>
	public void PlayCutsceneAnimation(string animationName)
	{
		StopFocus();
		if (null != animation)
			animation.Play(animationName);
	}

	/// <summary>
	/// Stops the cutscene animation and returns to the default view.
	/// </summary>
	public void StopCutsceneAnimation()
	{
		if (null != animation)
			animation.Stop();
		ResetToDefault();
	}
}
