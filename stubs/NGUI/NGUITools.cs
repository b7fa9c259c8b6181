// Stand-in for NGUI (the UI toolkit): NGUITools (sound with the game's patched voiceVolume and GetAudioSource, children, parents, activation, layers) and NGUIMath (springs, rectangles, widget bounds, colors).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// NGUI's helper functions.
public static class NGUITools
{
	static AudioListener mListener;
	static bool mLoaded;
	static float mGlobalVolume = 1f;
	static bool mVoiceLoaded;
	static float mVoiceVolume = 1f;

	/// Volume of the UI sounds (PlaySound), kept in PlayerPrefs "Sound".
	public static float soundVolume
	{
		get { if (!mLoaded) { mLoaded = true; mGlobalVolume = PlayerPrefs.GetFloat("Sound", 1f); } return mGlobalVolume; }
		set { if (mGlobalVolume != value || !mLoaded) { mLoaded = true; mGlobalVolume = value; PlayerPrefs.SetFloat("Sound", value); } }
	}

	/// The game's patch: volume of voice clips (GetAudioSource), kept in PlayerPrefs "Voice".
	public static float voiceVolume
	{
		get { if (!mVoiceLoaded) { mVoiceLoaded = true; mVoiceVolume = PlayerPrefs.GetFloat("Voice", 1f); } return mVoiceVolume; }
		set { if (mVoiceVolume != value || !mVoiceLoaded) { mVoiceLoaded = true; mVoiceVolume = value; PlayerPrefs.SetFloat("Voice", value); } }
	}

	/// The AudioSource on the listener's object (the AudioListener, else the main camera, which gets a listener); null when there is none.
	static AudioSource ListenerSource()
	{
		if (mListener == null)
		{
			mListener = UnityEngine.Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;
			if (mListener == null)
			{
				Camera cam = Camera.main;
				if (cam == null) cam = UnityEngine.Object.FindObjectOfType(typeof(Camera)) as Camera;
				if (cam != null) mListener = cam.gameObject.AddComponent<AudioListener>();
			}
		}
		if (mListener == null || !mListener.enabled || !mListener.gameObject.activeInHierarchy) return null;
		AudioSource source = mListener.GetComponent<AudioSource>();
		if (source == null) source = mListener.gameObject.AddComponent<AudioSource>();
		return source;
	}

	public static AudioSource PlaySound(AudioClip clip) { return PlaySound(clip, 1f, 1f); }
	public static AudioSource PlaySound(AudioClip clip, float volume) { return PlaySound(clip, volume, 1f); }
	/// Plays the clip once at volume × soundVolume on the listener's AudioSource; null when nothing plays (no clip, muted, no listener).
	public static AudioSource PlaySound(AudioClip clip, float volume, float pitch)
	{
		volume *= soundVolume;
		if (clip == null || volume <= 0.01f) return null;
		AudioSource source = ListenerSource();
		if (source == null) return null;
		source.pitch = pitch;
		source.PlayOneShot(clip, volume);
		return source;
	}

	/// The game's patch: the listener's AudioSource set up for the voice clip (clip, voiceVolume), not yet playing; null without a clip or listener.
	public static AudioSource GetAudioSource(AudioClip clip)
	{
		if (clip == null) return null;
		AudioSource source = ListenerSource();
		if (source == null) return null;
		source.clip = clip;
		source.volume = voiceVolume;
		source.pitch = 1f;
		return source;
	}

	public static int RandomRange(int min, int max)
	{
		if (min == max) return min;
		return UnityEngine.Random.Range(min, max + 1);
	}

	/// The object's path from the top ("Root/Child/Object").
	public static string GetHierarchy(GameObject obj)
	{
		string path = obj.name;
		for (Transform t = obj.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
		return path;
	}

	/// The first active camera that draws the layer.
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		foreach (Camera cam in FindActive<Camera>())
			if ((cam.cullingMask & mask) != 0) return cam;
		return null;
	}

	public static T[] FindActive<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
	}

	/// A box collider sized to the widgets under the object.
	public static BoxCollider AddWidgetCollider(GameObject go)
	{
		if (go == null) return null;
		Collider col = go.GetComponent<Collider>();
		BoxCollider box = col as BoxCollider;
		if (box == null)
		{
			if (col != null) UnityEngine.Object.DestroyImmediate(col);
			box = go.AddComponent<BoxCollider>();
		}
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform);
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0f);
		return box;
	}

	public static string GetName<T>() where T : Component
	{
		string s = typeof(T).ToString();
		if (s.StartsWith("UI")) s = s.Substring(2);
		else if (s.StartsWith("UnityEngine.")) s = s.Substring(12);
		return s;
	}

	/// A new empty child of the parent, on its layer, at the origin.
	public static GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject();
		if (parent != null) Attach(parent, go);
		return go;
	}

	/// A copy of the prefab as a child of the parent: zero local position and rotation, scale one, the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = UnityEngine.Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null) Attach(parent, go);
		return go;
	}

	static void Attach(GameObject parent, GameObject go)
	{
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	/// One more than the highest widget depth under the object.
	public static int CalculateNextDepth(GameObject go)
	{
		int depth = -1;
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>()) depth = Mathf.Max(depth, w.depth);
		return depth + 1;
	}

	/// A new child holding a T widget, drawn above the others.
	public static T AddWidget<T>(GameObject go) where T : UIWidget
	{
		int depth = CalculateNextDepth(go);
		T widget = AddChild<T>(go);
		widget.depth = depth;
		Vector3 scale = widget.transform.localScale;
		widget.transform.localScale = new Vector3(scale.x, scale.y, 1f);
		widget.gameObject.layer = go.layer;
		return widget;
	}

	public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName)
	{
		UISprite sprite = AddWidget<UISprite>(go);
		sprite.atlas = atlas;
		sprite.spriteName = spriteName;
		return sprite;
	}

	/// A new child named after T holding a T.
	public static T AddChild<T>(GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		go.name = GetName<T>();
		return go.AddComponent<T>();
	}

	/// The component on the object or the nearest one above it.
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.gameObject.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	/// The top object above this one.
	public static GameObject GetRoot(GameObject go) { return go == null ? null : go.transform.root.gameObject; }

	/// Destroys the object (an object is first taken off its parent, as NGUI does).
	public static void Destroy(UnityEngine.Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		UnityEngine.Object.Destroy(obj);
	}

	public static void DestroyImmediate(UnityEngine.Object obj) { if (obj != null) UnityEngine.Object.DestroyImmediate(obj); }

	/// SendMessage to every object in the scene.
	public static void Broadcast(string funcName)
	{
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>()) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
	}
	public static void Broadcast(string funcName, object param)
	{
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>()) go.SendMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
	}

	public static bool IsChild(Transform parent, Transform child)
	{
		if (parent == null || child == null) return false;
		for (Transform t = child; t != null; t = t.parent) if (t == parent) return true;
		return false;
	}

	/// Switches the object and everything under it on or off.
	public static void SetActive(GameObject go, bool state)
	{
		if (go == null) return;
		go.SetActiveRecursively(state);
	}

	/// Switches only the object itself on or off.
	public static void SetActiveSelf(GameObject go, bool state) { if (go != null) go.SetActive(state); }

	/// Switches the object's children (and theirs) on or off, not the object.
	public static void SetActiveChildren(GameObject go, bool state)
	{
		if (go == null) return;
		foreach (Transform child in go.transform) SetActive(child.gameObject, state);
	}

	public static bool GetActive(GameObject go) { return go != null && go.activeInHierarchy; }

	/// Puts the object and everything under it on the layer.
	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform) SetLayer(child.gameObject, layer);
	}

	public static void SetChildLayer(Transform t, int layer)
	{
		foreach (Transform child in t)
		{
			child.gameObject.layer = layer;
			SetChildLayer(child, layer);
		}
	}

	/// Tells the widgets under the object that their parent changed.
	public static void MarkParentAsChanged(GameObject go)
	{
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>()) w.CheckParent();
	}

	/// The component on the object, added when missing.
	public static T AddMissingComponent<T>(GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		return comp != null ? comp : go.AddComponent<T>();
	}

	public static Vector3 Round(Vector3 v) { return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)); }

	/// Rounds the position and the scale of the transform and of everything under it (whole units, as pixel-perfect UI needs).
	public static void MakePixelPerfect(Transform t)
	{
		UIWidget w = t.GetComponent<UIWidget>();
		if (w != null) w.MakePixelPerfect();
		else
		{
			t.localPosition = Round(t.localPosition);
			t.localScale = Round(t.localScale);
		}
		foreach (Transform child in t) MakePixelPerfect(child);
	}

	/// "[RRGGBB]" as a color (white when it isn't one).
	public static Color ParseColor(string text, int offset)
	{
		int r = (NGUIMath.HexToDecimal(text[offset]) << 4) | NGUIMath.HexToDecimal(text[offset + 1]);
		int g = (NGUIMath.HexToDecimal(text[offset + 2]) << 4) | NGUIMath.HexToDecimal(text[offset + 3]);
		int b = (NGUIMath.HexToDecimal(text[offset + 4]) << 4) | NGUIMath.HexToDecimal(text[offset + 5]);
		return new Color(r / 255f, g / 255f, b / 255f);
	}

	/// The color as "RRGGBB".
	public static string EncodeColor(Color c)
	{
		int i = 0xFFFFFF & (NGUIMath.ColorToInt(c) >> 8);
		return NGUIMath.DecimalToHex(i);
	}

	/// The text without its color codes ("[RRGGBB]" and "[-]").
	public static string StripSymbols(string text)
	{
		if (text == null) return null;
		var sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (c == '[')
			{
				if (i + 2 < text.Length && text[i + 1] == '-' && text[i + 2] == ']') { i += 2; continue; }
				if (i + 7 < text.Length && text[i + 7] == ']' && IsHex(text, i + 1, 6)) { i += 7; continue; }
			}
			sb.Append(c);
		}
		return sb.ToString();
	}

	static bool IsHex(string s, int start, int count)
	{
		for (int i = start; i < start + count; i++) if (!Uri.IsHexDigit(s[i])) return false;
		return true;
	}
}

/// NGUI's math helpers.
public static class NGUIMath
{
	public static float Lerp(float from, float to, float factor) { return from * (1f - factor) + to * factor; }
	public static int ClampIndex(int val, int max) { return val < 0 ? 0 : (val < max ? val : max - 1); }
	public static int RepeatIndex(int val, int max)
	{
		if (max < 1) return 0;
		while (val < 0) val += max;
		while (val >= max) val -= max;
		return val;
	}
	public static float WrapAngle(float angle)
	{
		while (angle > 180f) angle -= 360f;
		while (angle < -180f) angle += 360f;
		return angle;
	}
	public static float Wrap01(float val) { return val - Mathf.FloorToInt(val); }

	public static int HexToDecimal(char ch)
	{
		if (ch >= '0' && ch <= '9') return ch - '0';
		if (ch >= 'a' && ch <= 'f') return ch - 'a' + 10;
		if (ch >= 'A' && ch <= 'F') return ch - 'A' + 10;
		return 0xF;
	}
	public static char DecimalToHexChar(int num) { return "0123456789ABCDEF"[num & 0xF]; }
	public static string DecimalToHex(int num) { return (num & 0xFFFFFF).ToString("X6", CultureInfo.InvariantCulture); }

	/// The color as 0xRRGGBBAA.
	public static int ColorToInt(Color c)
	{
		int r = Mathf.RoundToInt(c.r * 255f), g = Mathf.RoundToInt(c.g * 255f), b = Mathf.RoundToInt(c.b * 255f), a = Mathf.RoundToInt(c.a * 255f);
		return (r << 24) | (g << 16) | (b << 8) | a;
	}
	public static Color IntToColor(int val)
	{
		return new Color(((val >> 24) & 0xFF) / 255f, ((val >> 16) & 0xFF) / 255f, ((val >> 8) & 0xFF) / 255f, (val & 0xFF) / 255f);
	}
	public static Color HexToColor(uint val) { return IntToColor((int)val); }

	/// Pixel rectangle to texture coordinates (y flipped) and back.
	public static Rect ConvertToTexCoords(Rect rect, int width, int height)
	{
		if (width == 0 || height == 0) return rect;
		return new Rect(rect.xMin / width, 1f - rect.yMax / height, rect.width / width, rect.height / height);
	}
	public static Rect ConvertToPixels(Rect rect, int width, int height, bool round)
	{
		Rect r = new Rect(rect.xMin * width, (1f - rect.yMax) * height, rect.width * width, rect.height * height);
		if (round) r = new Rect(Mathf.Round(r.x), Mathf.Round(r.y), Mathf.Round(r.width), Mathf.Round(r.height));
		return r;
	}
	public static Rect MakePixelPerfect(Rect rect)
	{
		return new Rect(Mathf.Round(rect.x), Mathf.Round(rect.y), Mathf.Round(rect.width), Mathf.Round(rect.height));
	}

	/// How far a rectangle (min..max) must move to sit inside an area; when it is larger than the area, it must cover it instead.
	public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
	{
		Vector2 offset = Vector2.zero;
		float cx = maxRect.x - minRect.x, cy = maxRect.y - minRect.y;
		float ax = maxArea.x - minArea.x, ay = maxArea.y - minArea.y;
		if (cx > ax) { float d = cx - ax; minArea.x -= d; maxArea.x += d; }
		if (cy > ay) { float d = cy - ay; minArea.y -= d; maxArea.y += d; }
		if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
		if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
		if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
		if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;
		return offset;
	}

	/// The four corners of a widget in its own space (size from relativeSize, placed by its pivot).
	static Vector3[] LocalCorners(UIWidget w)
	{
		Vector2 size = w.relativeSize;
		Vector2 offset = w.pivotOffset;
		float x = (offset.x + 0.5f) * size.x, y = (offset.y - 0.5f) * size.y;
		float hx = size.x * 0.5f, hy = size.y * 0.5f;
		return new[] { new Vector3(x - hx, y - hy, 0f), new Vector3(x - hx, y + hy, 0f), new Vector3(x + hx, y + hy, 0f), new Vector3(x + hx, y - hy, 0f) };
	}

	/// Bounds, in world space, of the widgets under the transform.
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
	{
		UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(trans.position, Vector3.zero);
		bool first = true;
		Bounds b = new Bounds();
		foreach (UIWidget w in widgets)
			foreach (Vector3 c in LocalCorners(w))
			{
				Vector3 p = w.cachedTransform.TransformPoint(c);
				if (first) { b = new Bounds(p, Vector3.zero); first = false; } else b.Encapsulate(p);
			}
		return b;
	}

	/// Bounds of the widgets under the transform, in the transform's own space.
	public static Bounds CalculateRelativeWidgetBounds(Transform trans) { return CalculateRelativeWidgetBounds(trans, trans); }

	/// Bounds of the widgets under `child`, in `root`'s space.
	public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
	{
		UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
		Matrix4x4 toRoot = root.worldToLocalMatrix;
		bool first = true;
		Bounds b = new Bounds();
		foreach (UIWidget w in widgets)
			foreach (Vector3 c in LocalCorners(w))
			{
				Vector3 p = toRoot.MultiplyPoint3x4(w.cachedTransform.TransformPoint(c));
				if (first) { b = new Bounds(p, Vector3.zero); first = false; } else b.Encapsulate(p);
			}
		return b;
	}

	/// The share of the way a spring of that strength covers in deltaTime seconds (framerate-independent, at most one second).
	public static float SpringLerp(float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		float step = 0.001f * strength;
		float cumulative = 0f;
		for (int i = 0; i < ms; ++i) cumulative = Mathf.Lerp(cumulative, 1f, step);
		return cumulative;
	}

	public static float SpringLerp(float from, float to, float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		float step = 0.001f * strength;
		for (int i = 0; i < ms; ++i) from = Mathf.Lerp(from, to, step);
		return from;
	}

	public static Vector2 SpringLerp(Vector2 from, Vector2 to, float strength, float deltaTime) { return Vector2.Lerp(from, to, SpringLerp(strength, deltaTime)); }
	public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime) { return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime)); }
	public static Quaternion SpringLerp(Quaternion from, Quaternion to, float strength, float deltaTime) { return Quaternion.Slerp(from, to, SpringLerp(strength, deltaTime)); }

	/// Slows the velocity down as a spring would over deltaTime and returns the distance covered meanwhile.
	public static Vector3 SpringDampen(ref Vector3 velocity, float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		float dampeningFactor = 1f - strength * 0.001f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		Vector3 offset = Vector3.zero;
		for (int i = 0; i < ms; ++i)
		{
			offset += velocity * 0.06f;
			velocity *= dampeningFactor;
		}
		return offset;
	}

	public static Vector2 SpringDampen(ref Vector2 velocity, float strength, float deltaTime)
	{
		Vector3 v = velocity;
		Vector3 offset = SpringDampen(ref v, strength, deltaTime);
		velocity = v;
		return offset;
	}

	/// Turns towards the target angle by at most maxAngle degrees.
	public static float RotateTowards(float from, float to, float maxAngle)
	{
		float diff = WrapAngle(to - from);
		if (Mathf.Abs(diff) > maxAngle) diff = maxAngle * Mathf.Sign(diff);
		return from + diff;
	}
}
