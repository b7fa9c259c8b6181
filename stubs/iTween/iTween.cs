// Stand-in for iTween (the iTween animation library): tweens run over Engine frames as iTween components on the animated object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A running tween. The static methods add one to the target object; its Update eases the value
/// with Time.deltaTime (Time.unscaledDeltaTime with "ignoretimescale"), sends the "onupdate",
/// "onstart" and "oncomplete" callbacks by SendMessage, and destroys the component when done.
/// Argument keys are case-insensitive, as in iTween.
/// </summary>
public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad, easeOutQuad, easeInOutQuad,
		easeInCubic, easeOutCubic, easeInOutCubic,
		easeInQuart, easeOutQuart, easeInOutQuart,
		easeInQuint, easeOutQuint, easeInOutQuint,
		easeInSine, easeOutSine, easeInOutSine,
		easeInExpo, easeOutExpo, easeInOutExpo,
		easeInCirc, easeOutCirc, easeInOutCirc,
		linear, spring,
		bounce, easeInBounce, easeOutBounce, easeInOutBounce,
		easeInBack, easeOutBack, easeInOutBack,
		elastic, easeInElastic, easeOutElastic, easeInOutElastic,
		punch
	}

	public enum LoopType { none, loop, pingPong }

	/// iTween's defaults.
	public static class Defaults
	{
		public static float time = 1f;
		public static float delay = 0f;
		public static EaseType easeType = EaseType.easeOutExpo;
		public static LoopType loopType = LoopType.none;
		public static bool isLocal = false;
		public static bool useRealTime = false;
	}

	public string id;
	public string type;
	public string method;
	public EaseType easeType;
	public float time;
	public float delay;
	public LoopType loopType;
	public bool isRunning;
	public bool isPaused;
	public string _name;

	Hashtable args;
	bool disposed, started, isLocal, useRealTime, reverse;
	float runningTime, delayLeft;
	object fromValue, toValue;

	// ---- the static entries ----

	/// Pairs the arguments into a Hashtable: key, value, key, value...
	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(args.Length / 2);
		if (args.Length % 2 != 0)
		{
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return null;
		}
		for (int i = 0; i < args.Length - 1; i += 2) table.Add(args[i], args[i + 1]);
		return table;
	}

	public static void MoveTo(GameObject target, Vector3 position, float time)
	{
		MoveTo(target, Hash("position", position, "time", time));
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		args["type"] = "move";
		args["method"] = "to";
		Launch(target, args);
	}

	/// Puts the object at the given position now and moves it back to where it was.
	public static void MoveFrom(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		Transform t = target.transform;
		bool local = args.Contains("islocal") ? (bool)args["islocal"] : Defaults.isLocal;
		Vector3 original = local ? t.localPosition : t.position;
		Vector3 from = original;
		if (args.Contains("position")) from = VectorOf(args["position"], local);
		else from = Axes(args, original);
		if (local) t.localPosition = from; else t.position = from;
		args["position"] = original;
		args.Remove("x"); args.Remove("y"); args.Remove("z");
		args["type"] = "move";
		args["method"] = "to";
		Launch(target, args);
	}

	/// Sets the object's local scale to the given one now and scales it back to what it was.
	public static void ScaleFrom(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		Transform t = target.transform;
		Vector3 original = t.localScale;
		Vector3 from = original;
		if (args.Contains("scale")) from = args["scale"] is Transform st ? st.localScale : (Vector3)args["scale"];
		else from = Axes(args, original);
		t.localScale = from;
		args["scale"] = original;
		args.Remove("x"); args.Remove("y"); args.Remove("z");
		args["type"] = "scale";
		args["method"] = "to";
		Launch(target, args);
	}

	/// Tweens a value (float, Vector2, Vector3, Color or Rect) from "from" to "to", handing each
	/// step to the "onupdate" method.
	public static void ValueTo(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		if (!args.Contains("onupdate") || !args.Contains("from") || !args.Contains("to"))
		{
			Debug.LogError("iTween Error: ValueTo() requires an 'onupdate' callback function and a 'from' and 'to' property.  The supplied 'onupdate' callback must accept a single argument that is the same type as the supplied 'from' and 'to' properties!");
			return;
		}
		object from = args["from"];
		string kind = from is Vector2 ? "vector2" : from is Vector3 ? "vector3" : from is Color ? "color" : from is Rect ? "rect" : from is float ? "float" : null;
		if (kind == null || args["to"] == null || args["to"].GetType() != from.GetType())
		{
			Debug.LogError("iTween Error: ValueTo() only works with interpolating Vector3s, Vector2s, floats, ints, Rects and Colors!");
			return;
		}
		args["type"] = "value";
		args["method"] = kind;
		if (!args.Contains("easetype")) args["easetype"] = EaseType.linear;
		Launch(target, args);
	}

	/// Ends every tween on the object; their oncomplete is not sent.
	public static void Stop(GameObject target)
	{
		foreach (iTween item in target.GetComponents<iTween>()) item.Dispose();
	}

	public static void Stop(GameObject target, bool includechildren)
	{
		Stop(target);
		if (includechildren) foreach (Transform child in target.transform) Stop(child.gameObject, true);
	}

	/// Freezes the object's tweens (their delay too) until Resume.
	public static void Pause(GameObject target)
	{
		foreach (iTween item in target.GetComponents<iTween>())
		{
			if (item.disposed) continue;
			item.isPaused = true;
			item.enabled = false;
		}
	}

	public static void Resume(GameObject target)
	{
		foreach (iTween item in target.GetComponents<iTween>())
		{
			if (item.disposed) continue;
			item.isPaused = false;
			item.enabled = true;
		}
	}

	/// The number of tweens on the object.
	public static int Count(GameObject target)
	{
		return target.GetComponents<iTween>().Count(t => !t.disposed);
	}

	// ---- launching ----

	static int nextId;

	static Hashtable CleanArgs(Hashtable args)
	{
		Hashtable clean = new Hashtable(args.Count);
		foreach (DictionaryEntry item in args)
		{
			object value = item.Value;
			if (value is int i) value = (float)i;
			else if (value is double d) value = (float)d;
			clean[item.Key.ToString().ToLowerInvariant()] = value;
		}
		return clean;
	}

	static void Launch(GameObject target, Hashtable args)
	{
		if (!args.Contains("id")) args["id"] = "itween" + (++nextId);
		if (!args.Contains("target")) args["target"] = target;
		iTween tween = target.AddComponent<iTween>();
		tween.Setup(args);
	}

	void Setup(Hashtable a)
	{
		args = a;
		id = (string)args["id"];
		type = (string)args["type"];
		method = (string)args["method"];
		_name = args["name"] as string;
		time = args.Contains("time") ? Convert.ToSingle(args["time"]) : Defaults.time;
		delay = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : Defaults.delay;
		delayLeft = delay;
		easeType = args.Contains("easetype") ? EaseOf(args["easetype"]) : Defaults.easeType;
		loopType = Defaults.loopType;
		if (args.Contains("looptype"))
			loopType = args["looptype"] is LoopType lt ? lt : (LoopType)Enum.Parse(typeof(LoopType), args["looptype"].ToString(), true);
		isLocal = args.Contains("islocal") ? (bool)args["islocal"] : Defaults.isLocal;
		useRealTime = args.Contains("ignoretimescale") ? (bool)args["ignoretimescale"] : Defaults.useRealTime;
	}

	static EaseType EaseOf(object value)
	{
		if (value is EaseType e) return e;
		return (EaseType)Enum.Parse(typeof(EaseType), value.ToString(), true);
	}

	static Vector3 VectorOf(object value, bool local)
	{
		if (value is Transform t) return local ? t.localPosition : t.position;
		return (Vector3)value;
	}

	static Vector3 Axes(Hashtable args, Vector3 start)
	{
		if (args.Contains("x")) start.x = Convert.ToSingle(args["x"]);
		if (args.Contains("y")) start.y = Convert.ToSingle(args["y"]);
		if (args.Contains("z")) start.z = Convert.ToSingle(args["z"]);
		return start;
	}

	// ---- running ----

	void Update()
	{
		if (disposed || args == null) return;
		float dt = useRealTime ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!started)
		{
			if (delayLeft > 0f) { delayLeft -= dt; if (delayLeft > 0f) return; dt = -delayLeft; delayLeft = 0f; }
			TweenStart();
			if (disposed) return;
		}
		runningTime += dt;
		float percentage = time > 0f ? Mathf.Clamp01(runningTime / time) : 1f;
		Apply(reverse ? 1f - percentage : percentage);
		CallBack("onupdate");
		if (percentage >= 1f) TweenComplete();
	}

	void TweenStart()
	{
		started = true;
		CallBack("onstart");
		if (ConflictCheck()) return;
		GenerateTargets();
		isRunning = true;
	}

	/// A newer move or scale of the same kind replaces the older one; an identical one is dropped.
	bool ConflictCheck()
	{
		if (type == "value") return false;
		foreach (iTween item in GetComponents<iTween>())
		{
			if (item == this || item.disposed || !item.isRunning || item.type != type || item.method != method) continue;
			bool same = item.args.Count == args.Count && args.Keys.Cast<object>().All(k =>
				(string)k == "id" || item.args.Contains(k) && Equals(item.args[k], args[k]));
			if (same) { Dispose(); return true; }
			item.Dispose();
		}
		return false;
	}

	void GenerateTargets()
	{
		Transform t = transform;
		if (type == "move")
		{
			Vector3 start = isLocal ? t.localPosition : t.position;
			fromValue = start;
			// In this stub only "position" or x/y/z set the goal, so a "path" argument, which
			// iTween's MoveTo follows, is ignored.
			toValue = args.Contains("position") ? VectorOf(args["position"], isLocal) : Axes(args, start);
			if (args.Contains("speed")) time = Vector3.Distance(start, (Vector3)toValue) / Convert.ToSingle(args["speed"]);
		}
		else if (type == "scale")
		{
			fromValue = t.localScale;
			toValue = args.Contains("scale") ? (args["scale"] is Transform st ? st.localScale : (Vector3)args["scale"]) : Axes(args, t.localScale);
			if (args.Contains("speed")) time = Vector3.Distance((Vector3)fromValue, (Vector3)toValue) / Convert.ToSingle(args["speed"]);
		}
		else
		{
			fromValue = args["from"];
			toValue = args["to"];
			if (args.Contains("speed")) time = Math.Abs(Distance(fromValue, toValue)) / Convert.ToSingle(args["speed"]);
		}
	}

	static float Distance(object a, object b)
	{
		if (a is float fa) return (float)b - fa;
		if (a is Vector2 va) return Vector2.Distance(va, (Vector2)b);
		if (a is Vector3 v3) return Vector3.Distance(v3, (Vector3)b);
		if (a is Color ca) { Color cb = (Color)b; return Vector4.Distance(new Vector4(ca.r, ca.g, ca.b, ca.a), new Vector4(cb.r, cb.g, cb.b, cb.a)); }
		Rect ra = (Rect)a, rb = (Rect)b;
		return Vector4.Distance(new Vector4(ra.x, ra.y, ra.width, ra.height), new Vector4(rb.x, rb.y, rb.width, rb.height));
	}

	void Apply(float percentage)
	{
		float k = Ease(easeType, percentage);
		Transform t = transform;
		if (type == "move")
		{
			Vector3 p = Lerp((Vector3)fromValue, (Vector3)toValue, k);
			if (isLocal) t.localPosition = p; else t.position = p;
		}
		else if (type == "scale")
		{
			t.localScale = Lerp((Vector3)fromValue, (Vector3)toValue, k);
		}
		else
		{
			object value;
			switch (fromValue)
			{
				case float f: value = f + ((float)toValue - f) * k; break;
				case Vector2 v2: { Vector2 e = (Vector2)toValue; value = new Vector2(v2.x + (e.x - v2.x) * k, v2.y + (e.y - v2.y) * k); break; }
				case Vector3 v3: value = Lerp(v3, (Vector3)toValue, k); break;
				case Color c: { Color e = (Color)toValue; value = new Color(c.r + (e.r - c.r) * k, c.g + (e.g - c.g) * k, c.b + (e.b - c.b) * k, c.a + (e.a - c.a) * k); break; }
				default:
				{
					Rect r = (Rect)fromValue, e = (Rect)toValue;
					value = new Rect(r.x + (e.x - r.x) * k, r.y + (e.y - r.y) * k, r.width + (e.width - r.width) * k, r.height + (e.height - r.height) * k);
					break;
				}
			}
			args["onupdateparams"] = value;
		}
	}

	static Vector3 Lerp(Vector3 a, Vector3 b, float k) { return new Vector3(a.x + (b.x - a.x) * k, a.y + (b.y - a.y) * k, a.z + (b.z - a.z) * k); }

	void TweenComplete()
	{
		isRunning = false;
		if (loopType == LoopType.none)
		{
			Dispose();
		}
		else
		{
			runningTime = 0f;
			isRunning = true;
			if (loopType == LoopType.pingPong) reverse = !reverse;
		}
		CallBack("oncomplete");
	}

	/// Sends a callback ("onstart", "onupdate", "oncomplete"): a method name, by SendMessage to the
	/// "...target" object (this object by default) with the "...params" value; or a delegate taking it.
	void CallBack(string callbackType)
	{
		if (!args.Contains(callbackType)) return;
		object callback = args[callbackType];
		object parameter = args[callbackType + "params"];
		if (callback is string name)
		{
			GameObject target = args.Contains(callbackType + "target") ? args[callbackType + "target"] as GameObject : gameObject;
			if (target == null) return;
			target.SendMessage(name, parameter, SendMessageOptions.DontRequireReceiver);
		}
		else if (callback is Action<object> action)
		{
			action(parameter);
		}
		else
		{
			Debug.LogError("iTween Error: Callback method references must be passed as a String!");
			Dispose();
		}
	}

	void Dispose()
	{
		if (disposed) return;
		disposed = true;
		isRunning = false;
		Destroy(this);
	}

	// ---- easing: each maps 0..1 to the eased fraction of the way (back and elastic overshoot) ----

	internal static float Ease(EaseType ease, float t)
	{
		const float PI = Mathf.PI;
		switch (ease)
		{
			case EaseType.easeInQuad: return t * t;
			case EaseType.easeOutQuad: return -t * (t - 2f);
			case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
			case EaseType.easeInCubic: return t * t * t;
			case EaseType.easeOutCubic: { float u = t - 1f; return u * u * u + 1f; }
			case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + 4f * (t - 1f) * (t - 1f) * (t - 1f);
			case EaseType.easeInQuart: return t * t * t * t;
			case EaseType.easeOutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
			case EaseType.easeInOutQuart: { if (t < 0.5f) return 8f * t * t * t * t; float u = t - 1f; return 1f - 8f * u * u * u * u; }
			case EaseType.easeInQuint: return t * t * t * t * t;
			case EaseType.easeOutQuint: { float u = t - 1f; return u * u * u * u * u + 1f; }
			case EaseType.easeInOutQuint: { if (t < 0.5f) return 16f * t * t * t * t * t; float u = t - 1f; return 1f + 16f * u * u * u * u * u; }
			case EaseType.easeInSine: return 1f - Mathf.Cos(t * PI / 2f);
			case EaseType.easeOutSine: return Mathf.Sin(t * PI / 2f);
			case EaseType.easeInOutSine: return -0.5f * (Mathf.Cos(PI * t) - 1f);
			case EaseType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
			case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case EaseType.easeInOutExpo:
				if (t <= 0f) return 0f;
				if (t >= 1f) return 1f;
				return t < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * t - 10f) : 1f - 0.5f * Mathf.Pow(2f, -20f * t + 10f);
			case EaseType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
			case EaseType.easeOutCirc: { float u = t - 1f; return Mathf.Sqrt(1f - u * u); }
			case EaseType.easeInOutCirc:
				return t < 0.5f ? 0.5f * (1f - Mathf.Sqrt(1f - 4f * t * t)) : 0.5f * (Mathf.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
			case EaseType.spring:
				return (Mathf.Sin(t * PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
			case EaseType.easeInBounce: return 1f - Bounce(1f - t);
			case EaseType.bounce:
			case EaseType.easeOutBounce: return Bounce(t);
			case EaseType.easeInOutBounce: return t < 0.5f ? 0.5f * (1f - Bounce(1f - 2f * t)) : 0.5f * Bounce(2f * t - 1f) + 0.5f;
			case EaseType.easeInBack: { const float s = 1.70158f; return t * t * ((s + 1f) * t - s); }
			case EaseType.easeOutBack: { const float s = 1.70158f; float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
			case EaseType.easeInOutBack:
			{
				const float s = 1.70158f * 1.525f;
				float u = t * 2f;
				if (u < 1f) return 0.5f * (u * u * ((s + 1f) * u - s));
				u -= 2f;
				return 0.5f * (u * u * ((s + 1f) * u + s) + 2f);
			}
			case EaseType.easeInElastic:
				if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
				return -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * (2f * PI) / 0.3f);
			case EaseType.elastic:
			case EaseType.easeOutElastic:
				if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
				return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - 0.075f) * (2f * PI) / 0.3f) + 1f;
			case EaseType.easeInOutElastic:
			{
				if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
				const float p = 0.3f * 1.5f, s = p / 4f;
				float u = t * 2f - 1f;
				if (u < 0f) return -0.5f * Mathf.Pow(2f, 10f * u) * Mathf.Sin((u - s) * (2f * PI) / p);
				return Mathf.Pow(2f, -10f * u) * Mathf.Sin((u - s) * (2f * PI) / p) * 0.5f + 1f;
			}
			case EaseType.punch:
				if (t <= 0f || t >= 1f) return 0f;
				return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - 0.075f) * (2f * PI) / 0.3f);
			default: return t;
		}
	}

	static float Bounce(float t)
	{
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}
}
