// Stand-in for NGUI (the UI toolkit): events and controls (UICamera with the stand-in-only Click/Press/Hover/Drag, UIEventListener, UIButtonMessage, UIButtonColor, UIButton, UIImageButton, UICheckbox, UISlider, UIScrollBar, UIInput, UIPopupList, UITextList, UICursor).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// Turns input into NGUI's events (OnHover, OnPress, OnClick, OnDrag, OnDrop, OnSelect...) sent with SendMessage to the object under the touch.
/// No device is read here: the host and the tests make the events with the stand-in-only Click, Press, Hover and Drag.
public class UICamera : MonoBehaviour
{
	public enum ClickNotification { None, Always, BasedOnDelta }

	/// One mouse button or finger and what it is doing.
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public Camera pressedCam;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public float clickTime = 0f;
		public ClickNotification clickNotification = ClickNotification.Always;
		public bool touchBegan = true;
		public bool pressStarted = false;
		public bool dragStarted = false;
	}

	static readonly List<UICamera> mList = new List<UICamera>();
	static GameObject mSel;

	/// How many mouse buttons NGUI watches (the game's patch: it sets 1).
	public static int mouseButtonsCount = 3;
	public static Vector2 lastTouchPosition = Vector2.zero;
	/// What the last Raycast hit.
	public static RaycastHit lastHit;
	public static UICamera current;
	public static Camera currentCamera;
	/// -1..-3 mouse buttons, 0+ fingers.
	public static int currentTouchID = -1;
	public static MouseOrTouch currentTouch;
	public static bool inputHasFocus = false;
	/// Also gets every event that any object gets.
	public static GameObject genericEventHandler;
	/// Gets the events that hit nothing.
	public static GameObject fallThrough;
	/// The object under the mouse.
	public static GameObject hoveredObject;

	public bool useMouse = true;
	public bool useTouch = true;
	public bool allowMultiTouch = true;
	public bool useKeyboard = true;
	public bool useController = true;
	public LayerMask eventReceiverMask = -1;
	public bool clipRaycasts = true;
	public float tooltipDelay = 1f;
	public bool stickyTooltip = true;
	public float mouseDragThreshold = 4f;
	public float mouseClickThreshold = 10f;
	public float touchDragThreshold = 40f;
	public float touchClickThreshold = 40f;
	public float rangeDistance = -1f;
	public string scrollAxisName = "Mouse ScrollWheel";
	public string verticalAxisName = "Vertical";
	public string horizontalAxisName = "Horizontal";
	public KeyCode submitKey0 = KeyCode.Return;
	public KeyCode submitKey1 = KeyCode.Space;
	public KeyCode cancelKey0 = KeyCode.Escape;
	public KeyCode cancelKey1 = KeyCode.None;
	Camera mCam;

	public Camera cachedCamera { get { if (mCam == null) mCam = GetComponent<Camera>(); return mCam; } }
	/// The UI cameras, nearest (highest depth) first.
	public static List<UICamera> list { get { return mList; } }
	/// The first UI camera.
	public static UICamera eventHandler { get { return mList.FirstOrDefault(c => c != null && c.enabled && c.gameObject.activeInHierarchy); } }
	public static Camera mainCamera { get { UICamera m = eventHandler; return m != null ? m.cachedCamera : null; } }
	public static int touchCount { get { return currentTouch != null && currentTouch.pressed != null ? 1 : 0; } }

	/// The selected object (keyboard focus); changing it sends OnSelect(false) to the old one and OnSelect(true) to the new one.
	public static GameObject selectedObject
	{
		get { return mSel; }
		set
		{
			if (mSel == value) return;
			if (mSel != null) { inputHasFocus = false; Notify(mSel, "OnSelect", false); }
			mSel = value;
			if (mSel != null) { inputHasFocus = mSel.GetComponent<UIInput>() != null; Notify(mSel, "OnSelect", true); }
		}
	}

	public static bool IsHighlighted(GameObject go) { return go != null && hoveredObject == go; }

	public static UICamera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		return mList.FirstOrDefault(c => c != null && c.cachedCamera != null && (c.cachedCamera.cullingMask & mask) != 0);
	}

	void Awake()
	{
		mList.Add(this);
		mList.Sort((a, b) => b.cachedCamera == null || a.cachedCamera == null ? 0 : b.cachedCamera.depth.CompareTo(a.cachedCamera.depth));
	}
	void OnDestroy() { mList.Remove(this); }

	/// As NGUI's per-frame mouse step: the first UI camera casts at the mouse, which leaves currentCamera on a UI camera (no device events: those come from Click, Press, Hover, Drag).
	void Update()
	{
		if (eventHandler != this) return;
		RaycastHit hit = new RaycastHit();
		Raycast(Input.mousePosition, ref hit);
	}

	/// Sends the event to the object (and to genericEventHandler) with SendMessage, no receiver required.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null) return;
		go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		if (genericEventHandler != null && genericEventHandler != go) genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	/// Casts a ray from a screen point through each enabled UI camera whose view holds the point (currentCamera left on the last one tried); true and `hit` filled at the first collider hit.
	public static bool Raycast(Vector3 inPos, ref RaycastHit hit)
	{
		foreach (UICamera cam in mList.ToArray())
		{
			if (cam == null || !cam.enabled || !cam.gameObject.activeInHierarchy || cam.cachedCamera == null) continue;
			Camera c = cam.cachedCamera;
			currentCamera = c;
			Vector3 vp = c.ScreenToViewportPoint(inPos);
			if (vp.x < 0f || vp.x > 1f || vp.y < 0f || vp.y > 1f) continue;
			Ray ray = c.ScreenPointToRay(inPos);
			int mask = c.cullingMask & (int)cam.eventReceiverMask;
			float dist = cam.rangeDistance > 0f ? cam.rangeDistance : c.farClipPlane - c.nearClipPlane;
			RaycastHit h;
			if (Physics.Raycast(ray, out h, dist, mask))
			{
				hit = h;
				hoveredObject = h.collider.gameObject;
				return true;
			}
		}
		return false;
	}

	// ---- stand-in-only: simulated input (the host and tests call these where a player would use the mouse) ----

	/// Points the mouse touch at the object: currentTouch, currentTouchID, currentCamera, lastTouchPosition (the object's screen point when a camera sees its layer).
	static MouseOrTouch Aim(GameObject go)
	{
		if (currentTouch == null) currentTouch = new MouseOrTouch();
		currentTouchID = -1;
		UICamera cam = go != null ? FindCameraForLayer(go.layer) : null;
		current = cam;
		currentCamera = cam != null ? cam.cachedCamera : Camera.main;
		if (go != null && currentCamera != null)
		{
			Vector3 sp = currentCamera.WorldToScreenPoint(go.transform.position);
			currentTouch.delta = new Vector2(sp.x, sp.y) - currentTouch.pos;
			currentTouch.pos = new Vector2(sp.x, sp.y);
		}
		else currentTouch.delta = Vector2.zero;
		lastTouchPosition = currentTouch.pos;
		currentTouch.current = go;
		return currentTouch;
	}

	/// Stand-in only: a full mouse click on the object as NGUI delivers it: OnPress(true) (and OnSelect), OnPress(false), OnClick.
	public static void Click(GameObject go)
	{
		if (go == null) return;
		Press(go, true);
		Press(go, false);
	}

	/// Stand-in only: false when the object's collider is off: NGUI's ray passes it by, so no press, click or drag reaches it.
	public static bool Reaches(GameObject go)
	{
		Collider c = go != null ? go.GetComponent<Collider>() : null;
		return go != null && (c == null || c.enabled);
	}

	/// Stand-in only: a press (true) or release of the mouse on the object, also the left mouse button's for Input; a release on the object that was pressed sends OnClick, as NGUI does. A press on an object whose collider is off reaches nothing.
	public static void Press(GameObject go, bool pressed)
	{
		Input.Simulate(KeyCode.Mouse0, pressed);
		if (pressed && !Reaches(go))
		{
			if (currentTouch != null) currentTouch.pressed = null;
			return;
		}
		MouseOrTouch touch = Aim(go);
		if (pressed)
		{
			touch.pressed = go;
			touch.dragged = go;
			touch.pressStarted = true;
			touch.dragStarted = false;
			touch.totalDelta = Vector2.zero;
			touch.clickNotification = ClickNotification.Always;
			Notify(go, "OnPress", true);
			selectedObject = go;
		}
		else
		{
			GameObject was = touch.pressed;
			if (was != null)
			{
				Notify(was, "OnPress", false);
				if (was == go && touch.clickNotification != ClickNotification.None)
				{
					float now = Time.realtimeSinceStartup;
					Notify(go, "OnClick", null);
					if (touch.clickTime + 0.25f > now) Notify(go, "OnDoubleClick", null);
					touch.clickTime = now;
				}
				else if (touch.dragStarted) Notify(go, "OnDrop", touch.dragged);
			}
			touch.pressed = null;
			touch.dragged = null;
			touch.pressStarted = false;
			touch.dragStarted = false;
		}
	}

	/// Stand-in only: the mouse moving onto (true) or off the object: OnHover, hoveredObject.
	public static void Hover(GameObject go, bool isOver)
	{
		Aim(go);
		if (isOver)
		{
			if (hoveredObject != null && hoveredObject != go) Notify(hoveredObject, "OnHover", false);
			hoveredObject = go;
		}
		else if (hoveredObject == go) hoveredObject = null;
		Notify(go, "OnHover", isOver);
	}

	/// Stand-in only: presses `dragged`, drags it by `delta` (OnDrag), releases it over `target` (OnPress(false) to the dragged, OnDrop(dragged) to the target); nothing when the dragged object's collider is off.
	public static void Drag(GameObject dragged, Vector2 delta, GameObject target)
	{
		if (!Reaches(dragged)) return;
		Press(dragged, true);
		MouseOrTouch touch = currentTouch;
		touch.dragStarted = true;
		touch.clickNotification = ClickNotification.None;
		touch.delta = delta;
		touch.totalDelta += delta;
		touch.pos += delta;
		Notify(dragged, "OnDrag", delta);
		if (target != null) Press(target, false);
		else
		{
			Input.Simulate(KeyCode.Mouse0, false);
			Notify(dragged, "OnPress", false);
			touch.pressed = null;
			touch.dragged = null;
		}
	}
}

/// Turns the NGUI events that reach its object into C# delegates.
public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void FloatDelegate(GameObject go, float delta);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);
	public delegate void StringDelegate(GameObject go, string text);
	public delegate void ObjectDelegate(GameObject go, GameObject draggedObject);
	public delegate void KeyCodeDelegate(GameObject go, KeyCode key);

	public object parameter;
	public VoidDelegate onSubmit;
	public VoidDelegate onClick;
	public VoidDelegate onDoubleClick;
	public BoolDelegate onHover;
	public BoolDelegate onPress;
	public BoolDelegate onSelect;
	public FloatDelegate onScroll;
	public VectorDelegate onDrag;
	public ObjectDelegate onDrop;
	public StringDelegate onInput;
	public KeyCodeDelegate onKey;

	void OnSubmit() { if (onSubmit != null) onSubmit(gameObject); }
	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnDoubleClick() { if (onDoubleClick != null) onDoubleClick(gameObject); }
	void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
	void OnScroll(float delta) { if (onScroll != null) onScroll(gameObject, delta); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
	void OnDrop(GameObject go) { if (onDrop != null) onDrop(gameObject, go); }
	void OnInput(string text) { if (onInput != null) onInput(gameObject, text); }
	void OnKey(KeyCode key) { if (onKey != null) onKey(gameObject, key); }

	/// The listener on the object (added when missing).
	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}

/// On its trigger (a click by default) sends functionName, with its own object as the argument, to target (itself when none) and, with includeChildren, to every object under target.
public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren = false;
	bool mStarted;
	bool mHighlighted;

	void Start() { mStarted = true; }
	void OnEnable() { if (mStarted && mHighlighted) OnHover(UICamera.IsHighlighted(gameObject)); }

	void OnHover(bool isOver)
	{
		if (!enabled) return;
		if ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut)) Send();
		mHighlighted = isOver;
	}

	void OnPress(bool isPressed)
	{
		if (!enabled) return;
		if ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease)) Send();
	}

	void OnClick() { if (enabled && trigger == Trigger.OnClick) Send(); }
	void OnDoubleClick() { if (enabled && trigger == Trigger.OnDoubleClick) Send(); }

	void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		if (target == null) target = gameObject;
		if (includeChildren)
		{
			foreach (Transform t in target.GetComponentsInChildren<Transform>())
				t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
		else target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

/// Tints a widget (tweenTarget, else its own object) on hover and press, with a short TweenColor.
public class UIButtonColor : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color hover = new Color(0.6f, 1f, 0.2f, 1f);
	public Color pressed = Color.grey;
	public float duration = 0.2f;
	protected Color mColor;
	protected bool mStarted = false;
	protected bool mHighlighted = false;

	/// The color shown when nothing happens to the button.
	public Color defaultColor
	{
		get { if (!mStarted) Init(); return mColor; }
		set { if (!mStarted) Init(); mColor = value; }
	}

	void Start()
	{
		if (!mStarted) Init();
		mStarted = true;
	}

	protected virtual void OnEnable() { if (mStarted && mHighlighted) OnHover(UICamera.IsHighlighted(gameObject)); }

	void OnDisable()
	{
		if (mStarted && tweenTarget != null)
		{
			TweenColor tc = tweenTarget.GetComponent<TweenColor>();
			if (tc != null) { tc.color = mColor; tc.enabled = false; }
		}
	}

	protected void Init()
	{
		mStarted = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		UIWidget widget = tweenTarget.GetComponent<UIWidget>();
		if (widget != null) mColor = widget.color;
		else
		{
			Renderer ren = tweenTarget.GetComponent<Renderer>();
			if (ren != null && ren.sharedMaterial != null) mColor = ren.material.color;
			else
			{
				Light lt = tweenTarget.GetComponent<Light>();
				mColor = lt != null ? lt.color : Color.white;
			}
		}
		OnEnable();
	}

	public virtual void OnPress(bool isPressed)
	{
		if (!enabled) return;
		if (!mStarted) Init();
		if (tweenTarget != null) TweenColor.Begin(tweenTarget, duration, isPressed ? pressed : (UICamera.IsHighlighted(gameObject) ? hover : mColor));
	}

	public virtual void OnHover(bool isOver)
	{
		if (!enabled) return;
		if (!mStarted) Init();
		if (tweenTarget != null) TweenColor.Begin(tweenTarget, duration, isOver ? hover : mColor);
		mHighlighted = isOver;
	}
}

/// A button: UIButtonColor plus a disabled state (its collider off, disabledColor shown).
public class UIButton : UIButtonColor
{
	public Color disabledColor = Color.grey;

	protected override void OnEnable()
	{
		if (isEnabled) base.OnEnable();
		else UpdateColor(false, true);
	}

	public override void OnHover(bool isOver) { if (isEnabled) base.OnHover(isOver); }
	public override void OnPress(bool isPressed) { if (isEnabled) base.OnPress(isPressed); }

	/// Whether the button takes clicks: its collider is enabled.
	public bool isEnabled
	{
		get { Collider col = GetComponent<Collider>(); return col != null && col.enabled; }
		set
		{
			Collider col = GetComponent<Collider>();
			if (col == null || col.enabled == value) return;
			col.enabled = value;
			UpdateColor(value, false);
		}
	}

	public void UpdateColor(bool shouldBeEnabled, bool immediate)
	{
		if (tweenTarget == null) return;
		if (!mStarted) Init();
		Color c = shouldBeEnabled ? defaultColor : disabledColor;
		TweenColor tc = TweenColor.Begin(tweenTarget, 0.15f, c);
		if (immediate) { tc.color = c; tc.enabled = false; }
	}
}

/// A button that swaps its sprite for normal, hover and pressed.
public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;

	public bool isEnabled
	{
		get { Collider col = GetComponent<Collider>(); return col != null && col.enabled; }
		set
		{
			Collider col = GetComponent<Collider>();
			if (col == null || col.enabled == value) return;
			col.enabled = value;
			UpdateImage();
		}
	}

	void Awake() { if (target == null) target = GetComponentInChildren<UISprite>(); }
	void OnEnable() { UpdateImage(); }

	void UpdateImage()
	{
		if (target == null) return;
		if (isEnabled || GetComponent<Collider>() == null) target.spriteName = UICamera.IsHighlighted(gameObject) ? hoverSprite : normalSprite;
		else target.spriteName = string.IsNullOrEmpty(disabledSprite) ? normalSprite : disabledSprite;
		target.MakePixelPerfect();
	}

	void OnHover(bool isOver)
	{
		if (!enabled || target == null) return;
		target.spriteName = isOver ? hoverSprite : normalSprite;
		target.MakePixelPerfect();
	}

	void OnPress(bool pressed)
	{
		if (!enabled || target == null) return;
		if (pressed) { target.spriteName = pressedSprite; target.MakePixelPerfect(); }
		else UpdateImage();
	}
}

/// A checkbox (or, with radioButtonRoot, a radio button): a click toggles isChecked; a change fires onStateChange and SendMessage(functionName, state) to eventReceiver.
public class UICheckbox : MonoBehaviour
{
	public delegate void OnStateChange(bool state);

	/// The checkbox whose change is being reported.
	public static UICheckbox current;

	public UISprite checkSprite;
	public Animation checkAnimation;
	public bool startsChecked = true;
	/// Checkboxes under the same root act as radio buttons: checking one unchecks the others.
	public Transform radioButtonRoot;
	public bool optionCanBeNone = false;
	public GameObject eventReceiver;
	public string functionName = "OnActivate";
	public OnStateChange onStateChange;
	bool mChecked = true;
	bool mStarted = false;

	/// Checked or not; a radio button can't be unchecked by hand unless optionCanBeNone.
	public bool isChecked
	{
		get { return mChecked; }
		set { if (radioButtonRoot == null || value || optionCanBeNone || !mStarted) Set(value); }
	}

	void Awake() { if (checkSprite != null) checkSprite.alpha = startsChecked ? 1f : 0f; }

	void Start()
	{
		if (eventReceiver == null) eventReceiver = gameObject;
		mChecked = !startsChecked;
		mStarted = true;
		Set(startsChecked);
	}

	void OnClick() { if (enabled) isChecked = !isChecked; }

	void Set(bool state)
	{
		if (!mStarted)
		{
			mChecked = state;
			startsChecked = state;
			if (checkSprite != null) checkSprite.alpha = state ? 1f : 0f;
			return;
		}
		if (mChecked == state) return;

		if (radioButtonRoot != null && state)
			foreach (UICheckbox cb in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
				if (cb != this && cb.radioButtonRoot == radioButtonRoot) cb.Set(false);

		mChecked = state;
		if (checkSprite != null)
		{
			Color c = checkSprite.color;
			c.a = mChecked ? 1f : 0f;
			TweenColor.Begin(checkSprite.gameObject, 0.2f, c);
		}

		UICheckbox before = current;
		current = this;
		if (onStateChange != null) onStateChange(mChecked);
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName)) eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
		current = before;

		if (checkAnimation != null && checkAnimation.clip != null) checkAnimation.Play();
	}
}

/// A slider: sliderValue 0..1 (in numberOfSteps steps when set), shown by the foreground's scale (or its fill) and the thumb; a change fires onValueChange and SendMessage(functionName, value) to eventReceiver.
public class UISlider : IgnoreTimeScale
{
	public enum Direction { Horizontal, Vertical }
	public delegate void OnValueChange(float val);

	public static UISlider current;

	public Transform foreground;
	public Transform thumb;
	public Direction direction = Direction.Horizontal;
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	public OnValueChange onValueChange;
	public int numberOfSteps = 0;
	[SerializeField] float rawValue = 1f;
	Vector2 mSize = Vector2.zero;
	bool mInitDone;
	UIFilledSprite mFGFilled;

	public float sliderValue
	{
		get
		{
			float val = rawValue;
			if (numberOfSteps > 1) val = Mathf.Round(val * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return val;
		}
		set { Set(value, false); }
	}

	/// The foreground's size at full value.
	public Vector2 fullSize { get { if (!mInitDone) Init(); return mSize; } set { if (mSize != value) { mSize = value; ForceUpdate(); } } }

	void Init()
	{
		mInitDone = true;
		if (foreground != null)
		{
			mFGFilled = foreground.GetComponent<UIFilledSprite>();
			if (mSize == Vector2.zero) mSize = foreground.localScale;
		}
	}

	void Awake() { Init(); }

	/// As NGUI: the thumb's press and drag move the slider as its own do.
	void Start()
	{
		if (thumb != null && thumb.collider != null)
		{
			UIEventListener listener = UIEventListener.Get(thumb.gameObject);
			listener.onPress += (go, pressed) => { if (pressed) UpdateDrag(); };
			listener.onDrag += (go, delta) => UpdateDrag();
		}
		Set(rawValue, true);
	}

	void OnPress(bool pressed) { if (pressed) UpdateDrag(); }
	void OnDrag(Vector2 delta) { UpdateDrag(); }

	/// As NGUI: the touch's ray meets the slider's plane; where it does along the slider's box collider is the value.
	void UpdateDrag()
	{
		BoxCollider box = collider as BoxCollider;
		if (box == null || UICamera.currentCamera == null || UICamera.currentTouch == null) return;
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.None;
		Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
		Vector3 normal = transform.rotation * Vector3.back;
		float along = Vector3.Dot(ray.direction, normal);
		float dist = along == 0f ? -1f : Vector3.Dot(transform.position - ray.origin, normal) / along;
		if (dist < 0f) return;
		Vector3 dir = transform.InverseTransformPoint(ray.GetPoint(dist)) - box.center + box.size * 0.5f;
		Set(direction == Direction.Horizontal ? dir.x / box.size.x : dir.y / box.size.y, false);
	}

	void Set(float input, bool force)
	{
		if (!mInitDone) Init();
		float val = Mathf.Clamp01(input);
		if (val < 0.001f) val = 0f;
		float before = sliderValue;
		rawValue = val;
		float after = sliderValue;
		if (!force && before == after) return;

		Vector3 scale = new Vector3(mSize.x, mSize.y, 1f);
		if (direction == Direction.Horizontal) scale.x *= after; else scale.y *= after;
		if (mFGFilled != null) mFGFilled.fillAmount = after;
		else if (foreground != null) foreground.localScale = scale;
		if (thumb != null && foreground != null)
		{
			Vector3 pos = thumb.localPosition;
			Vector3 fg = foreground.localPosition;
			if (direction == Direction.Horizontal) pos.x = fg.x + mSize.x * after; else pos.y = fg.y + mSize.y * after;
			thumb.localPosition = pos;
		}

		UISlider was = current;
		current = this;
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName)) eventReceiver.SendMessage(functionName, after, SendMessageOptions.DontRequireReceiver);
		if (onValueChange != null) onValueChange(after);
		current = was;
	}

	/// Shows the value again and fires the change events.
	public void ForceUpdate() { Set(rawValue, true); }
}

/// A scroll bar: background and foreground sprites; scrollValue places the foreground, barSize sizes it.
[ExecuteInEditMode]
public class UIScrollBar : MonoBehaviour
{
	public enum Direction { Horizontal, Vertical }
	public delegate void OnScrollBarChange(UIScrollBar sb);
	public delegate void OnDragFinished();

	[HideInInspector, SerializeField] protected UISprite mBG;
	[HideInInspector, SerializeField] protected UISprite mFG;
	[HideInInspector, SerializeField] protected Direction mDir = Direction.Horizontal;
	[HideInInspector, SerializeField] protected bool mInverted = false;
	[HideInInspector, SerializeField] protected float mScroll = 0f;
	[HideInInspector, SerializeField] protected float mSize = 1f;
	protected Transform mTrans;
	protected bool mIsDirty = false;

	public OnScrollBarChange onChange;
	public OnDragFinished onDragFinished;

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }
	public UISprite background { get { return mBG; } set { if (mBG != value) { mBG = value; mIsDirty = true; } } }
	public UISprite foreground { get { return mFG; } set { if (mFG != value) { mFG = value; mIsDirty = true; } } }
	public Direction direction { get { return mDir; } set { if (mDir != value) { mDir = value; mIsDirty = true; } } }
	public bool inverted { get { return mInverted; } set { if (mInverted != value) { mInverted = value; mIsDirty = true; } } }

	public float scrollValue
	{
		get { return mScroll; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mScroll == val) return;
			mScroll = val;
			mIsDirty = true;
			if (onChange != null) onChange(this);
		}
	}

	public float barSize
	{
		get { return mSize; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mSize == val) return;
			mSize = val;
			mIsDirty = true;
			if (onChange != null) onChange(this);
		}
	}

	/// Alpha of both sprites; the bar's colliders are off while it is invisible.
	public float alpha
	{
		get { return mFG != null ? mFG.alpha : (mBG != null ? mBG.alpha : 0f); }
		set
		{
			foreach (UISprite s in new[] { mFG, mBG })
			{
				if (s == null) continue;
				s.alpha = value;
				Collider c = s.GetComponent<Collider>();
				if (c != null) c.enabled = value > 0.001f;
			}
		}
	}

	void Start() { ForceUpdate(); }
	void Update() { if (mIsDirty) ForceUpdate(); }

	/// Places and sizes the foreground within the background for scrollValue and barSize.
	public virtual void ForceUpdate()
	{
		mIsDirty = false;
		if (mBG == null || mFG == null) return;
		mSize = Mathf.Clamp01(mSize);
		mScroll = Mathf.Clamp01(mScroll);
		Vector4 bg = mBG.border, fg = mFG.border;
		Vector3 bgScale = mBG.cachedTransform.localScale;
		Vector2 inner = new Vector2(Mathf.Max(0f, bgScale.x - bg.x - bg.z), Mathf.Max(0f, bgScale.y - bg.y - bg.w));
		float pos = mInverted ? 1f - mScroll : mScroll;
		mBG.cachedTransform.localPosition = Vector3.zero;
		if (mDir == Direction.Horizontal)
		{
			Vector2 size = new Vector2(inner.x * mSize, inner.y);
			mFG.pivot = UIWidget.Pivot.Left;
			mBG.pivot = UIWidget.Pivot.Left;
			mFG.cachedTransform.localPosition = new Vector3(bg.x - fg.x + (inner.x - size.x) * pos, 0f, 0f);
			mFG.cachedTransform.localScale = new Vector3(size.x + fg.x + fg.z, size.y + fg.y + fg.w, 1f);
		}
		else
		{
			Vector2 size = new Vector2(inner.x, inner.y * mSize);
			mFG.pivot = UIWidget.Pivot.Top;
			mBG.pivot = UIWidget.Pivot.Top;
			mFG.cachedTransform.localPosition = new Vector3(0f, -bg.y + fg.y - (inner.y - size.y) * pos, 0f);
			mFG.cachedTransform.localScale = new Vector3(size.x + fg.x + fg.z, size.y + fg.y + fg.w, 1f);
		}
		if (pos < 0.999f && pos > 0.001f) mFG.MakePixelPerfect();
	}
}

/// A text field: while selected it takes the typed characters (Input.inputString); Return submits (onSubmit, SendMessage(functionName, text) to eventReceiver).
public class UIInput : MonoBehaviour
{
	public enum KeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }
	public delegate char Validator(string currentText, char nextChar);
	public delegate void OnSubmit(string inputString);

	public static UIInput current;

	public UILabel label;
	public int maxChars = 0;
	public string caratChar = "|";
	public Validator validator;
	public KeyboardType type = KeyboardType.Default;
	public bool isPassword = false;
	public bool autoCorrect = false;
	public bool useLabelTextAtStart = false;
	public Color activeColor = Color.white;
	public GameObject selectOnTab;
	public GameObject eventReceiver;
	public string functionName = "OnSubmit";
	public OnSubmit onSubmit;
	string mText = "";
	string mDefaultText = "";
	Color mDefaultColor = Color.white;
	bool mDoInit = true;

	/// The typed text (without the caret).
	public string text
	{
		get { if (mDoInit) Init(); return mText; }
		set
		{
			if (mDoInit) Init();
			mText = value ?? "";
			if (maxChars > 0 && mText.Length > maxChars) mText = mText.Substring(0, maxChars);
			UpdateLabel();
		}
	}

	public string defaultText { get { return mDefaultText; } set { if (mDoInit) Init(); mDefaultText = value ?? ""; UpdateLabel(); } }

	public bool selected
	{
		get { return UICamera.selectedObject == gameObject; }
		set
		{
			if (!value && UICamera.selectedObject == gameObject) UICamera.selectedObject = null;
			else if (value) UICamera.selectedObject = gameObject;
		}
	}

	void Init()
	{
		mDoInit = false;
		if (label == null) label = GetComponentInChildren<UILabel>();
		if (label != null)
		{
			if (useLabelTextAtStart) mText = label.text;
			mDefaultText = label.text;
			mDefaultColor = label.color;
			label.supportEncoding = false;
			label.password = isPassword;
		}
	}

	void Awake() { Init(); }
	void OnEnable() { if (UICamera.IsHighlighted(gameObject)) OnSelect(true); }
	void OnDisable() { if (UICamera.IsHighlighted(gameObject)) OnSelect(false); }

	void OnSelect(bool isSelected)
	{
		if (mDoInit) Init();
		if (label != null && enabled && gameObject.activeInHierarchy) UpdateLabel(isSelected);
	}

	void UpdateLabel() { UpdateLabel(selected); }
	void UpdateLabel(bool isSelected)
	{
		if (label == null) return;
		string shown = string.IsNullOrEmpty(mText) && !isSelected ? mDefaultText : mText;
		label.text = isSelected ? shown + caratChar : shown;
		label.showLastPasswordChar = isSelected;
		label.color = isSelected || shown != mDefaultText ? activeColor : mDefaultColor;
	}

	void Update()
	{
		if (!selected) return;
		string typed = Input.inputString;
		if (string.IsNullOrEmpty(typed)) return;
		foreach (char c in typed) Append(c);
	}

	/// Handles one typed character: backspace deletes, Return submits, others are validated and appended.
	void Append(char c)
	{
		if (c == '\b')
		{
			if (mText.Length > 0) mText = mText.Substring(0, mText.Length - 1);
			UpdateLabel(true);
			SendMessage("OnInputChanged", this, SendMessageOptions.DontRequireReceiver);
			return;
		}
		if (c == '\r' || c == '\n') { Submit(); return; }
		if (c < ' ') return;
		if (maxChars > 0 && mText.Length >= maxChars) return;
		if (validator != null) { c = validator(mText, c); if (c == 0) return; }
		mText += c;
		UpdateLabel(true);
		SendMessage("OnInputChanged", this, SendMessageOptions.DontRequireReceiver);
	}

	/// Submits the text as Return does: onSubmit, then SendMessage(functionName, text) to eventReceiver (itself when none); the field loses its selection.
	public void Submit()
	{
		UIInput was = current;
		current = this;
		if (onSubmit != null) onSubmit(mText);
		if (eventReceiver == null) eventReceiver = gameObject;
		eventReceiver.SendMessage(functionName, mText, SendMessageOptions.DontRequireReceiver);
		current = was;
		selected = false;
	}
}

/// A drop-down list of strings; choosing an item sets selection, shows it in textLabel and fires onSelectionChange and SendMessage(functionName, item) to eventReceiver.
public class UIPopupList : MonoBehaviour
{
	public enum Position { Auto, Above, Below }
	public delegate void OnSelectionChange(string item);

	public static UIPopupList current;

	public UIAtlas atlas;
	public UIFont font;
	public UILabel textLabel;
	public string backgroundSprite;
	public string highlightSprite;
	public Position position = Position.Auto;
	public List<string> items = new List<string>();
	public Vector2 padding = new Vector3(4f, 4f);
	public float textScale = 1f;
	public Color textColor = Color.white;
	public Color backgroundColor = Color.white;
	public Color highlightColor = new Color(152f / 255f, 1f, 51f / 255f, 1f);
	public bool isAnimated = true;
	/// Shows Localization's text for the chosen key.
	public bool isLocalized = false;
	public GameObject eventReceiver;
	public string functionName = "OnSelectionChange";
	public OnSelectionChange onSelectionChange;
	[SerializeField] protected string mSelectedItem;
	protected bool mOpen;

	/// True while the list is shown (between a click on the control and a choice).
	public bool isOpen { get { return mOpen; } }

	public string selection
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			if (textLabel != null) textLabel.text = isLocalized ? Localization.instance.Get(value) : value;
			UIPopupList was = current;
			current = this;
			if (onSelectionChange != null) onSelectionChange(mSelectedItem);
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName) && Application.isPlaying)
				eventReceiver.SendMessage(functionName, mSelectedItem, SendMessageOptions.DontRequireReceiver);
			current = was;
		}
	}

	protected virtual void Start()
	{
		if (textLabel != null)
		{
			if (string.IsNullOrEmpty(mSelectedItem))
			{
				if (items.Count > 0) selection = items[0];
			}
			else
			{
				string s = mSelectedItem;
				mSelectedItem = null;
				selection = s;
			}
		}
	}

	/// Opens the list (there is nothing to show: a following Choose picks the item).
	protected virtual void OnClick() { if (enabled && items.Count > 0) mOpen = !mOpen; }

	/// Stand-in only: picks an item as a click on it in the open list would: the selection is set
	/// (and its event sent) while the list is open, then the list closes.
	public void Choose(string item)
	{
		selection = item;
		mOpen = false;
	}
}

/// A scrolling list of text lines in a label (newest last), at most maxEntries paragraphs.
public class UITextList : MonoBehaviour
{
	public enum Style { Text, Chat }

	public Style style = Style.Text;
	public UILabel textLabel;
	public float maxWidth = 0f;
	public float maxHeight = 0f;
	public int maxEntries = 50;
	public bool supportScrollWheel = true;
	protected readonly List<string> mParagraphs = new List<string>();

	public void Clear()
	{
		mParagraphs.Clear();
		UpdateVisibleText();
	}

	public void Add(string text)
	{
		if (mParagraphs.Count >= maxEntries) mParagraphs.RemoveAt(0);
		mParagraphs.Add(text ?? "");
		UpdateVisibleText();
	}

	void Awake() { if (textLabel == null) textLabel = GetComponentInChildren<UILabel>(); }

	protected void UpdateVisibleText()
	{
		if (textLabel == null) return;
		textLabel.text = style == Style.Chat ? string.Join("\n", Enumerable.Reverse(mParagraphs)) : string.Join("\n", mParagraphs);
	}
}

/// The mouse cursor drawn as a sprite of an atlas: Set and Clear change what it shows.
public class UICursor : MonoBehaviour
{
	static UICursor mInstance;

	public Camera uiCamera;
	/// The atlas and sprite the cursor shows (also when no UICursor object exists).
	public static UIAtlas currentAtlas { get; private set; }
	public static string currentSprite { get; private set; }
	UISprite mSprite;
	UIAtlas mAtlas;
	string mSpriteName;

	void Awake() { mInstance = this; }
	void OnDestroy() { if (mInstance == this) mInstance = null; }

	void Start()
	{
		mSprite = GetComponentInChildren<UISprite>();
		if (mSprite != null) { mAtlas = mSprite.atlas; mSpriteName = mSprite.spriteName; }
		if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
	}

	void Update()
	{
		if (uiCamera == null) return;
		Vector3 pos = Input.mousePosition;
		pos.x = Mathf.Clamp01(pos.x / Screen.width);
		pos.y = Mathf.Clamp01(pos.y / Screen.height);
		transform.position = uiCamera.ViewportToWorldPoint(pos);
	}

	/// Shows that sprite of the atlas as the cursor.
	public static void Set(UIAtlas atlas, string sprite)
	{
		currentAtlas = atlas;
		currentSprite = sprite;
		if (mInstance != null && mInstance.mSprite != null)
		{
			mInstance.mSprite.atlas = atlas;
			mInstance.mSprite.spriteName = sprite;
		}
	}

	/// Back to the cursor's own sprite.
	public static void Clear()
	{
		if (mInstance != null && mInstance.mSprite != null) Set(mInstance.mAtlas, mInstance.mSpriteName);
		else Set(null, null);
	}
}
