// Stand-in for NGUI (the UI toolkit): IgnoreTimeScale, UITweener and the tweens (position, scale, rotation, color, alpha, transform); they run over the engine's frames and fire their finish callbacks.
using System;
using UnityEngine;

/// Gives its subclasses the real (unscaled) time that passed between their updates.
public class IgnoreTimeScale : MonoBehaviour
{
	float mTimeStart;
	float mTimeDelta;
	float mActual;
	bool mTimeStarted;

	/// Real seconds that passed at the last UpdateRealTimeDelta.
	public float realTimeDelta { get { return mTimeDelta; } }

	protected virtual void OnEnable()
	{
		mTimeStarted = true;
		mTimeDelta = 0f;
		mTimeStart = Time.realtimeSinceStartup;
	}

	/// Reads the real time that passed since the previous call (at most one second) and returns it.
	protected float UpdateRealTimeDelta()
	{
		float now = Time.realtimeSinceStartup;
		if (!mTimeStarted)
		{
			mTimeStarted = true;
			mTimeStart = now;
			mTimeDelta = 0f;
			return 0f;
		}
		mActual += Mathf.Max(0f, now - mTimeStart);
		mTimeDelta = 0.001f * Mathf.Round(mActual * 1000f);
		mActual -= mTimeDelta;
		if (mTimeDelta > 1f) mTimeDelta = 1f;
		mTimeStart = now;
		return mTimeDelta;
	}
}

/// Base of the tweens: a factor runs from 0 to 1 (or back) over `duration` seconds after `delay`; the subclass applies it in OnUpdate.
public abstract class UITweener : IgnoreTimeScale
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
	public enum Style { Once, Loop, PingPong }
	public delegate void OnFinished(UITweener tween);

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	public bool steeperCurves = false;
	public int tweenGroup = 0;
	/// Gets SendMessage(callWhenFinished, this tween) when a Once tween ends.
	public GameObject eventReceiver;
	public string callWhenFinished;
	public OnFinished onFinished;

	bool mStarted;
	float mStartTime;
	float mDuration;
	float mAmountPerDelta = 1f;
	float mFactor;

	/// How much the factor changes per second; its sign is the direction.
	public float amountPerDelta
	{
		get
		{
			if (mDuration != duration)
			{
				mDuration = duration;
				mAmountPerDelta = Mathf.Abs(duration > 0f ? 1f / duration : 1000f) * (mAmountPerDelta < 0f ? -1f : 1f);
			}
			return mAmountPerDelta;
		}
	}

	/// Where the tween is, 0..1.
	public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

	void Start() { Update(); }

	void Update()
	{
		float delta = ignoreTimeScale ? UpdateRealTimeDelta() : Time.deltaTime;
		float time = ignoreTimeScale ? Time.realtimeSinceStartup : Time.time;

		if (!mStarted)
		{
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;

		mFactor += amountPerDelta * delta;

		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mAmountPerDelta = -mAmountPerDelta;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mAmountPerDelta = -mAmountPerDelta;
			}
		}

		if (style == Style.Once && (mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);

			if (onFinished != null) onFinished(this);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);

			// A callback may have started the tween again (Play, Reset): only a tween still at its end stops.
			if ((mFactor == 1f && mAmountPerDelta > 0f) || (mFactor == 0f && mAmountPerDelta < 0f)) enabled = false;
		}
		else Sample(mFactor, false);
	}

	/// Applies the eased factor through OnUpdate.
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		switch (method)
		{
			case Method.EaseIn:
				val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
				if (steeperCurves) val *= val;
				break;
			case Method.EaseOut:
				val = Mathf.Sin(0.5f * Mathf.PI * val);
				if (steeperCurves) { val = 1f - val; val = 1f - val * val; }
				break;
			case Method.EaseInOut:
				val = val - Mathf.Sin(val * 2f * Mathf.PI) / (2f * Mathf.PI);
				if (steeperCurves)
				{
					val = val * 2f - 1f;
					float sign = val < 0f ? -1f : 1f;
					val = 1f - Mathf.Abs(val);
					val = sign * (1f - val * val) * 0.5f + 0.5f;
				}
				break;
			case Method.BounceIn: val = Bounce(val); break;
			case Method.BounceOut: val = 1f - Bounce(1f - val); break;
		}
		OnUpdate(val, isFinished);
	}

	/// A ball dropped from 1 that bounces three times on the way to 0 (mirrored: rises to 1).
	static float Bounce(float t)
	{
		t = 1f - t;
		float v;
		if (t < 1f / 2.75f) v = 7.5625f * t * t;
		else if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; v = 7.5625f * t * t + 0.75f; }
		else if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; v = 7.5625f * t * t + 0.9375f; }
		else { t -= 2.625f / 2.75f; v = 7.5625f * t * t + 0.984375f; }
		return 1f - v;
	}

	/// Plays towards `to` (forward) or back towards `from`.
	public void Play(bool forward)
	{
		mAmountPerDelta = Mathf.Abs(amountPerDelta);
		if (!forward) mAmountPerDelta = -mAmountPerDelta;
		enabled = true;
	}

	/// Plays in the other direction from where it is.
	public void Toggle()
	{
		if (mFactor > 0f) mAmountPerDelta = -amountPerDelta;
		else mAmountPerDelta = Mathf.Abs(amountPerDelta);
		enabled = true;
	}

	/// Back to the start of the current direction (the delay counts again) and applies that state.
	public void Reset()
	{
		mStarted = false;
		mFactor = mAmountPerDelta < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	/// Applies a factor (already eased) to the target.
	protected abstract void OnUpdate(float factor, bool isFinished);

	/// Adds (or reuses) a T on the object and starts it forward from the beginning, callbacks cleared.
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mAmountPerDelta = Mathf.Abs(comp.mAmountPerDelta);
		comp.style = Style.Once;
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.onFinished = null;
		comp.enabled = true;
		return comp;
	}
}

/// Tweens the local position.
public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;
	Transform mTrans;

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }
	public Vector3 position { get { return cachedTransform.localPosition; } set { cachedTransform.localPosition = value; } }

	protected override void OnUpdate(float factor, bool isFinished) { cachedTransform.localPosition = from * (1f - factor) + to * factor; }

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.from = comp.position;
		comp.to = pos;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}

/// Tweens the local scale.
public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;
	/// Asks the UIGrid above to lay its children out again while the scale changes.
	public bool updateTable = false;
	Transform mTrans;
	UIGrid mGrid;

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }
	public Vector3 scale { get { return cachedTransform.localScale; } set { cachedTransform.localScale = value; } }

	protected override void OnUpdate(float factor, bool isFinished)
	{
		cachedTransform.localScale = from * (1f - factor) + to * factor;
		if (updateTable)
		{
			if (mGrid == null) mGrid = NGUITools.FindInParents<UIGrid>(gameObject);
			if (mGrid != null) mGrid.repositionNow = true;
		}
	}

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = comp.scale;
		comp.to = scale;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}

/// Tweens the local rotation between two sets of Euler angles.
public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;
	Transform mTrans;

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }
	public Quaternion rotation { get { return cachedTransform.localRotation; } set { cachedTransform.localRotation = value; } }

	protected override void OnUpdate(float factor, bool isFinished)
	{
		cachedTransform.localRotation = Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), factor);
	}

	public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = Begin<TweenRotation>(go, duration);
		comp.from = comp.rotation.eulerAngles;
		comp.to = rot.eulerAngles;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}

/// Tweens the color of the widget on (or under) the object, else of its renderer's material or its light.
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;
	bool mFound;
	UIWidget mWidget;
	Material mMat;
	Light mLight;

	void Find()
	{
		mFound = true;
		mWidget = GetComponentInChildren<UIWidget>();
		if (mWidget != null) return;
		Renderer ren = GetComponent<Renderer>();
		if (ren != null) mMat = ren.material;
		mLight = GetComponent<Light>();
	}

	public Color color
	{
		get
		{
			if (!mFound) Find();
			if (mWidget != null) return mWidget.color;
			if (mLight != null) return mLight.color;
			if (mMat != null) return mMat.color;
			return Color.black;
		}
		set
		{
			if (!mFound) Find();
			if (mWidget != null) mWidget.color = value;
			if (mMat != null) mMat.color = value;
			if (mLight != null) { mLight.color = value; mLight.enabled = value.r + value.g + value.b > 0.01f; }
		}
	}

	protected override void OnUpdate(float factor, bool isFinished) { color = Color.Lerp(from, to, factor); }

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.color;
		comp.to = color;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}

/// Tweens the alpha of the widget on the object, else of its renderer's material.
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;
	bool mFound;
	UIWidget mWidget;
	Material mMat;

	void Find()
	{
		mFound = true;
		mWidget = GetComponent<UIWidget>();
		if (mWidget == null && GetComponent<Renderer>() != null) mMat = GetComponent<Renderer>().material;
		if (mWidget == null && mMat == null) mWidget = GetComponentInChildren<UIWidget>();
	}

	public float alpha
	{
		get
		{
			if (!mFound) Find();
			if (mWidget != null) return mWidget.alpha;
			return mMat != null ? mMat.color.a : 0f;
		}
		set
		{
			if (!mFound) Find();
			if (mWidget != null) mWidget.alpha = value;
			else if (mMat != null) { Color c = mMat.color; c.a = value; mMat.color = c; }
		}
	}

	protected override void OnUpdate(float factor, bool isFinished) { alpha = Mathf.Lerp(from, to, factor); }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.alpha;
		comp.to = alpha;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}

/// Tweens position, rotation and scale from one transform's to another's (from the object's own when `from` is null).
public class TweenTransform : UITweener
{
	public Transform from;
	public Transform to;
	/// Becomes the object's parent when the tween ends.
	public Transform parentWhenFinished;
	Transform mTrans;
	Vector3 mPos;
	Quaternion mRot;
	Vector3 mScale;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (to == null) return;
		if (mTrans == null)
		{
			mTrans = transform;
			mPos = mTrans.position;
			mRot = mTrans.rotation;
			mScale = mTrans.localScale;
		}
		Vector3 p = from != null ? from.position : mPos;
		Quaternion r = from != null ? from.rotation : mRot;
		Vector3 s = from != null ? from.localScale : mScale;
		mTrans.position = p * (1f - factor) + to.position * factor;
		mTrans.localScale = s * (1f - factor) + to.localScale * factor;
		mTrans.rotation = Quaternion.Slerp(r, to.rotation, factor);
		if (isFinished && parentWhenFinished != null) mTrans.parent = parentWhenFinished;
	}

	public static TweenTransform Begin(GameObject go, float duration, Transform to) { return Begin(go, duration, null, to); }
	public static TweenTransform Begin(GameObject go, float duration, Transform from, Transform to)
	{
		TweenTransform comp = Begin<TweenTransform>(go, duration);
		comp.from = from;
		comp.to = to;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}
