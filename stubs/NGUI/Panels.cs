// Stand-in for NGUI (the UI toolkit): panels and layout (UIPanel with its clip range, UIDrawCall.Clipping, UIRoot, UIAnchor, UIGrid, UIPanelAlpha, UIDraggablePanel, UIDragPanelContents, SpringPanel).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// NGUI's draw call; only its clipping modes are used here (nothing is drawn).
public class UIDrawCall
{
	public enum Clipping { None, HardClip, AlphaClip, SoftClip }
}

/// Groups the widgets under it; may clip them to a rectangle (clipRange: center x, y and size z, w in local units).
[ExecuteInEditMode]
public class UIPanel : MonoBehaviour
{
	public enum DebugInfo { None, Gizmos, Geometry }

	public bool showInPanelTool = true;
	public bool generateNormals = false;
	public bool depthPass = false;
	public bool widgetsAreStatic = false;
	[SerializeField] DebugInfo mDebugInfo = DebugInfo.Gizmos;
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = Vector4.zero;
	[SerializeField] Vector2 mClipSoftness = new Vector2(40f, 40f);
	GameObject mGo;
	Transform mTrans;

	public GameObject cachedGameObject { get { if (mGo == null) mGo = gameObject; return mGo; } }
	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }
	public DebugInfo debugInfo { get { return mDebugInfo; } set { mDebugInfo = value; } }
	public UIDrawCall.Clipping clipping { get { return mClipping; } set { mClipping = value; } }
	public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }
	public Vector2 clipSoftness { get { return mClipSoftness; } set { mClipSoftness = value; } }

	/// The widgets that belong to this panel (the nearest panel above them).
	public List<UIWidget> widgets
	{
		get { return GetComponentsInChildren<UIWidget>(true).Where(w => Find(w.cachedTransform, false) == this).ToList(); }
	}

	public void Refresh() { foreach (UIWidget w in widgets) w.MarkAsChanged(); }
	public void MarkMaterialAsChanged(Material mat, bool sort) { }
	public void AddWidget(UIWidget w) { if (w != null) w.panel = this; }
	public void RemoveWidget(UIWidget w) { if (w != null && w.panel == this) w.panel = null; }

	/// Sets the alpha of every widget under the panel.
	public void SetAlphaRecursive(float val, bool rebuildList)
	{
		foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true)) w.alpha = val;
	}

	/// True when the point (world space) is inside the clip area, or the panel does not clip.
	public bool IsVisible(Vector3 worldPos)
	{
		if (mClipping == UIDrawCall.Clipping.None) return true;
		Vector3 p = cachedTransform.InverseTransformPoint(worldPos);
		return Mathf.Abs(p.x - mClipRange.x) <= mClipRange.z * 0.5f && Mathf.Abs(p.y - mClipRange.y) <= mClipRange.w * 0.5f;
	}

	/// True when any part of the widget is inside the clip area.
	public bool IsVisible(UIWidget w)
	{
		if (w == null || !w.enabled || !w.gameObject.activeInHierarchy || w.alpha < 0.001f) return false;
		if (mClipping == UIDrawCall.Clipping.None) return true;
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(cachedTransform, w.cachedTransform);
		float hx = mClipRange.z * 0.5f, hy = mClipRange.w * 0.5f;
		return b.max.x >= mClipRange.x - hx && b.min.x <= mClipRange.x + hx && b.max.y >= mClipRange.y - hy && b.min.y <= mClipRange.y + hy;
	}

	/// How far content spanning min..max (panel space) must move to sit inside the clip area.
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		float hx = mClipRange.z * 0.5f, hy = mClipRange.w * 0.5f;
		Vector2 minArea = new Vector2(mClipRange.x - hx, mClipRange.y - hy);
		Vector2 maxArea = new Vector2(mClipRange.x + hx, mClipRange.y + hy);
		if (mClipping == UIDrawCall.Clipping.SoftClip)
		{
			minArea += mClipSoftness;
			maxArea -= mClipSoftness;
		}
		return NGUIMath.ConstrainRect(min, max, minArea, maxArea);
	}

	/// The panel on the object or nearest above it; when none, one is added to the top object (as NGUI does).
	public static UIPanel Find(Transform trans) { return Find(trans, true); }
	public static UIPanel Find(Transform trans, bool createIfMissing)
	{
		Transform start = trans;
		UIPanel panel = null;
		while (trans != null)
		{
			panel = trans.GetComponent<UIPanel>();
			if (panel != null || trans.parent == null) break;
			trans = trans.parent;
		}
		if (panel == null && createIfMissing && trans != null && trans != start)
		{
			panel = trans.gameObject.AddComponent<UIPanel>();
			NGUITools.SetChildLayer(trans, trans.gameObject.layer);
		}
		return panel;
	}
}

/// The top of a UI: scales itself so that one unit is one pixel of its active height.
[ExecuteInEditMode]
public class UIRoot : MonoBehaviour
{
	static readonly List<UIRoot> mRoots = new List<UIRoot>();

	public bool automatic = true;
	public int manualHeight = 800;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;
	Transform mTrans;

	public static List<UIRoot> list { get { return mRoots; } }

	/// The height the UI is laid out for: the screen's (clamped) when automatic, else manualHeight.
	public int activeHeight { get { return automatic ? Mathf.Clamp(Screen.height, minimumHeight, maximumHeight) : manualHeight; } }

	public float GetPixelSizeAdjustment(int height)
	{
		height = Mathf.Max(2, height);
		if (automatic) return 1f;
		return (float)manualHeight / height;
	}

	void Awake() { mTrans = transform; mRoots.Add(this); }
	void OnDestroy() { mRoots.Remove(this); }
	void Start() { Update(); }

	void Update()
	{
		if (mTrans == null) return;
		float h = activeHeight;
		if (h <= 0f) return;
		float size = 2f / h;
		if (mTrans.localScale != new Vector3(size, size, size)) mTrans.localScale = new Vector3(size, size, size);
	}

	/// BroadcastMessage to every UI root (OnLocalize after a language change, for one).
	public static void Broadcast(string funcName)
	{
		foreach (UIRoot root in mRoots.ToArray()) if (root != null) root.BroadcastMessage(funcName, SendMessageOptions.DontRequireReceiver);
	}
	public static void Broadcast(string funcName, object param)
	{
		if (param == null) { Broadcast(funcName); return; }
		foreach (UIRoot root in mRoots.ToArray()) if (root != null) root.BroadcastMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
	}
}

/// Keeps its object at a side or corner of the UI camera's view, plus an offset relative to the view's size.
[ExecuteInEditMode]
public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Camera uiCamera = null;
	public UIWidget widgetContainer = null;
	public UIPanel panelContainer = null;
	public Side side = Side.Center;
	public bool halfPixelOffset = true;
	public bool runOnlyOnce = false;
	public float depthOffset = 0f;
	public Vector2 relativeOffset = Vector2.zero;
	Transform mTrans;

	void Awake() { mTrans = transform; }
	void Start() { if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer); Update(); }

	void Update()
	{
		if (uiCamera == null || widgetContainer != null || panelContainer != null) return;
		Rect rect = uiCamera.pixelRect;
		float cx = (rect.xMin + rect.xMax) * 0.5f, cy = (rect.yMin + rect.yMax) * 0.5f;
		Vector3 v = new Vector3(cx, cy, 0f);
		if (side == Side.TopLeft || side == Side.Left || side == Side.BottomLeft) v.x = rect.xMin;
		else if (side == Side.TopRight || side == Side.Right || side == Side.BottomRight) v.x = rect.xMax;
		if (side == Side.TopLeft || side == Side.Top || side == Side.TopRight) v.y = rect.yMax;
		else if (side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight) v.y = rect.yMin;
		v.x += relativeOffset.x * rect.width;
		v.y += relativeOffset.y * rect.height;
		if (uiCamera.orthographic) { v.x = Mathf.Round(v.x); v.y = Mathf.Round(v.y); }
		v.z = uiCamera.WorldToScreenPoint(mTrans.position).z + depthOffset;
		Vector3 world = uiCamera.ScreenToWorldPoint(v);
		if (mTrans.position != world) mTrans.position = world;
		if (runOnlyOnce && Application.isPlaying) enabled = false;
	}
}

/// Lays its children out in rows or columns of fixed-size cells.
[ExecuteInEditMode]
public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	/// Cells per line (0: one line).
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	/// Lays out again on the next Update.
	public bool repositionNow = false;
	/// Orders the children by name first.
	public bool sorted = false;
	public bool hideInactive = true;
	bool mStarted;

	void Start() { mStarted = true; Reposition(); }

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public static int SortByName(Transform a, Transform b) { return string.Compare(a.name, b.name, StringComparison.Ordinal); }

	/// Puts the children in their cells now (before the grid's Start: on the next Update).
	public void Reposition()
	{
		if (!mStarted)
		{
			repositionNow = true;
			return;
		}
		List<Transform> children = new List<Transform>();
		foreach (Transform t in transform)
			if (t != null && (!hideInactive || t.gameObject.activeSelf)) children.Add(t);
		if (sorted) children.Sort(SortByName);

		int x = 0, y = 0;
		foreach (Transform t in children)
		{
			float depth = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, depth)
				: new Vector3(cellWidth * y, -cellHeight * x, depth);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}

		UIDraggablePanel drag = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		if (drag != null) drag.UpdateScrollbars(true);
	}
}

/// Sets the alpha of every widget under it (each widget's own alpha times this) and turns their colliders off when invisible.
public class UIPanelAlpha : MonoBehaviour
{
	public float alpha = 1f;
	UIWidget[] mWidgets;
	float[] mAlpha;
	Collider[] mColliders;
	float mLastAlpha = 1f;

	void Start()
	{
		mWidgets = GetComponentsInChildren<UIWidget>(true);
		mAlpha = mWidgets.Select(w => w.alpha).ToArray();
		mColliders = GetComponentsInChildren<Collider>(true);
		mLastAlpha = -1f;
		Update();
	}

	void Update()
	{
		alpha = Mathf.Clamp01(alpha);
		if (mWidgets == null || mLastAlpha == alpha) return;
		mLastAlpha = alpha;
		for (int i = 0; i < mWidgets.Length; i++) if (mWidgets[i] != null) mWidgets[i].alpha = mAlpha[i] * alpha;
		foreach (Collider c in mColliders) if (c != null) c.enabled = alpha > 0.01f;
	}
}

/// A clipped panel whose content can be dragged (scrolled) within the clip area, with optional scroll bars.
[RequireComponent(typeof(UIPanel))]
public class UIDraggablePanel : IgnoreTimeScale
{
	public enum DragEffect { None, Momentum, MomentumAndSpring }
	public enum ShowCondition { Always, OnlyIfNeeded, WhenDragging }
	public delegate void OnDragFinished();

	public bool restrictWithinPanel = true;
	public bool disableDragIfFits = false;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	/// Which axes move: (1, 0, 0) horizontal only, (0, 1, 0) vertical only.
	public Vector3 scale = Vector3.one;
	public float scrollWheelFactor = 0f;
	public float momentumAmount = 35f;
	/// Where ResetPosition puts the view: 0..1 along each axis.
	public Vector2 relativePositionOnReset = Vector2.zero;
	public bool repositionClipping = false;
	public UIScrollBar horizontalScrollBar;
	public UIScrollBar verticalScrollBar;
	public ShowCondition showScrollBars = ShowCondition.OnlyIfNeeded;
	public OnDragFinished onDragFinished;

	Transform mTrans;
	UIPanel mPanel;
	bool mPressed;
	Vector3 mMomentum = Vector3.zero;
	float mScroll = 0f;
	bool mIgnoreCallbacks;
	int mTouches;

	public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }
	Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	/// Bounds of the widgets under the panel, in the panel's space.
	public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(cachedTransform, cachedTransform); } }

	public bool shouldMoveHorizontally
	{
		get
		{
			float size = bounds.size.x;
			if (panel.clipping == UIDrawCall.Clipping.SoftClip) size += panel.clipSoftness.x * 2f;
			return size > panel.clipRange.z;
		}
	}

	public bool shouldMoveVertically
	{
		get
		{
			float size = bounds.size.y;
			if (panel.clipping == UIDrawCall.Clipping.SoftClip) size += panel.clipSoftness.y * 2f;
			return size > panel.clipRange.w;
		}
	}

	bool shouldMove
	{
		get
		{
			if (!disableDragIfFits) return true;
			Bounds b = bounds;
			Vector4 clip = panel.clipRange;
			Vector2 soft = panel.clipping == UIDrawCall.Clipping.SoftClip ? panel.clipSoftness : Vector2.zero;
			float hx = clip.z * 0.5f - soft.x, hy = clip.w * 0.5f - soft.y;
			return b.min.x < clip.x - hx || b.max.x > clip.x + hx || b.min.y < clip.y - hy || b.max.y > clip.y + hy;
		}
	}

	public Vector3 currentMomentum { get { return mMomentum; } set { mMomentum = value; } }

	void Awake() { mTrans = transform; mPanel = GetComponent<UIPanel>(); }

	void Start()
	{
		UpdateScrollbars(true);
		if (horizontalScrollBar != null) horizontalScrollBar.onChange += OnScrollBar;
		if (verticalScrollBar != null) verticalScrollBar.onChange += OnScrollBar;
	}

	void OnScrollBar(UIScrollBar sb)
	{
		if (mIgnoreCallbacks) return;
		float x = horizontalScrollBar != null ? horizontalScrollBar.scrollValue : 0f;
		float y = verticalScrollBar != null ? verticalScrollBar.scrollValue : 0f;
		SetDragAmount(x, y, false);
	}

	/// Springs (or moves at once) the content back inside the clip area; true when it had to move.
	public bool RestrictWithinBounds(bool instant)
	{
		Bounds b = bounds;
		Vector3 constraint = panel.CalculateConstrainOffset(b.min, b.max);
		if (constraint.magnitude <= 0.001f) return false;
		if (!instant && dragEffect == DragEffect.MomentumAndSpring)
			SpringPanel.Begin(panel.gameObject, cachedTransform.localPosition + constraint, 13f);
		else
		{
			MoveRelative(constraint);
			mMomentum = Vector3.zero;
			mScroll = 0f;
		}
		return true;
	}

	public void DisableSpring()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}

	/// Sets the scroll bars from where the content is.
	public void UpdateScrollbars(bool recalculateBounds)
	{
		if (panel == null || (horizontalScrollBar == null && verticalScrollBar == null)) return;
		Bounds b = bounds;
		Vector2 bmin = b.min, bmax = b.max;
		if (panel.clipping == UIDrawCall.Clipping.SoftClip) { bmin -= panel.clipSoftness; bmax += panel.clipSoftness; }
		Vector4 clip = panel.clipRange;
		mIgnoreCallbacks = true;
		if (horizontalScrollBar != null && bmax.x > bmin.x)
		{
			float ext = clip.z * 0.5f, width = bmax.x - bmin.x;
			float min = Mathf.Clamp01((clip.x - ext - bmin.x) / width), max = Mathf.Clamp01((bmax.x - ext - clip.x) / width);
			float sum = min + max;
			horizontalScrollBar.barSize = 1f - sum;
			horizontalScrollBar.scrollValue = sum > 0.001f ? min / sum : 0f;
		}
		if (verticalScrollBar != null && bmax.y > bmin.y)
		{
			float ext = clip.w * 0.5f, height = bmax.y - bmin.y;
			float min = Mathf.Clamp01((clip.y - ext - bmin.y) / height), max = Mathf.Clamp01((bmax.y - ext - clip.y) / height);
			float sum = min + max;
			verticalScrollBar.barSize = 1f - sum;
			verticalScrollBar.scrollValue = sum > 0.001f ? 1f - min / sum : 0f;
		}
		mIgnoreCallbacks = false;
	}

	/// Scrolls to a relative place: x 0 (left) .. 1 (right), y 0 (top) .. 1 (bottom).
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		DisableSpring();
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;
		Vector4 cr = panel.clipRange;
		float hx = cr.z * 0.5f, hy = cr.w * 0.5f;
		float left = b.min.x + hx, right = b.max.x - hx, bottom = b.min.y + hy, top = b.max.y - hy;
		if (panel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			left -= panel.clipSoftness.x; right += panel.clipSoftness.x;
			bottom -= panel.clipSoftness.y; top += panel.clipSoftness.y;
		}
		float ox = Mathf.Lerp(left, right, x), oy = Mathf.Lerp(top, bottom, y);
		if (!updateScrollbars)
		{
			Vector3 pos = cachedTransform.localPosition;
			if (scale.x != 0f) pos.x += cr.x - ox;
			if (scale.y != 0f) pos.y += cr.y - oy;
			cachedTransform.localPosition = pos;
		}
		if (scale.x != 0f) cr.x = ox;
		if (scale.y != 0f) cr.y = oy;
		panel.clipRange = cr;
		if (updateScrollbars) UpdateScrollbars(false);
	}

	public void ResetPosition()
	{
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, false);
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, true);
	}

	/// Moves the content by an offset in panel space, the clip range the other way.
	public void MoveRelative(Vector3 relative)
	{
		cachedTransform.localPosition += relative;
		Vector4 cr = panel.clipRange;
		cr.x -= relative.x;
		cr.y -= relative.y;
		panel.clipRange = cr;
		UpdateScrollbars(false);
	}

	public void MoveAbsolute(Vector3 absolute)
	{
		Vector3 a = cachedTransform.InverseTransformPoint(absolute);
		Vector3 b = cachedTransform.InverseTransformPoint(Vector3.zero);
		MoveRelative(a - b);
	}

	/// A press (true) or release on the content, from UIDragPanelContents.
	public void Press(bool pressed)
	{
		if (!enabled || !gameObject.activeInHierarchy) return;
		mTouches += pressed ? 1 : -1;
		if (mTouches < 0) mTouches = 0;
		mPressed = mTouches > 0;
		if (pressed)
		{
			mMomentum = Vector3.zero;
			mScroll = 0f;
			DisableSpring();
		}
		else
		{
			if (restrictWithinPanel && panel.clipping != UIDrawCall.Clipping.None && dragEffect == DragEffect.MomentumAndSpring) RestrictWithinBounds(false);
			if (onDragFinished != null) onDragFinished();
		}
	}

	/// A drag of the content by `delta` pixels (taken as panel units), restricted to the axes in `scale`.
	public void Drag(Vector2 delta)
	{
		if (!enabled || !gameObject.activeInHierarchy || !shouldMove) return;
		Vector3 offset = Vector3.Scale(new Vector3(delta.x, delta.y, 0f), scale);
		mMomentum = Vector3.Lerp(mMomentum, mMomentum + offset * (0.01f * momentumAmount), 0.67f);
		MoveRelative(offset);
		if (restrictWithinPanel && panel.clipping != UIDrawCall.Clipping.None && dragEffect != DragEffect.MomentumAndSpring) RestrictWithinBounds(true);
	}

	public void Scroll(float delta)
	{
		if (!enabled || !gameObject.activeInHierarchy || scrollWheelFactor == 0f) return;
		DisableSpring();
		mScroll += delta * scrollWheelFactor;
	}

	void LateUpdate()
	{
		float delta = UpdateRealTimeDelta();
		if (mPressed) return;
		if (mScroll != 0f)
		{
			mMomentum += scale * (mScroll * 0.05f);
			mScroll = NGUIMath.SpringLerp(mScroll, 0f, 20f, delta);
			if (Mathf.Abs(mScroll) < 0.0001f) mScroll = 0f;
		}
		if (mMomentum.magnitude > 0.0001f && dragEffect != DragEffect.None)
		{
			MoveRelative(NGUIMath.SpringDampen(ref mMomentum, 9f, delta));
			if (restrictWithinPanel && panel.clipping != UIDrawCall.Clipping.None) RestrictWithinBounds(false);
		}
		else mMomentum = Vector3.zero;
	}
}

/// Forwards presses and drags on its object to a UIDraggablePanel (the nearest above, when not set).
public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	void Start() { if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject); }

	void OnPress(bool pressed)
	{
		if (enabled && gameObject.activeInHierarchy && draggablePanel != null) draggablePanel.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (enabled && gameObject.activeInHierarchy && draggablePanel != null) draggablePanel.Drag(delta);
	}

	void OnScroll(float delta)
	{
		if (enabled && gameObject.activeInHierarchy && draggablePanel != null) draggablePanel.Scroll(delta);
	}
}

/// Springs a panel's content to a target position (moving the clip range with it), then turns itself off.
public class SpringPanel : IgnoreTimeScale
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;
	UIPanel mPanel;
	Transform mTrans;
	UIDraggablePanel mDrag;

	void Start()
	{
		mPanel = GetComponent<UIPanel>();
		mDrag = GetComponent<UIDraggablePanel>();
		mTrans = transform;
	}

	void Update()
	{
		if (mTrans == null) Start();
		float delta = UpdateRealTimeDelta();
		Vector3 before = mTrans.localPosition;
		mTrans.localPosition = NGUIMath.SpringLerp(mTrans.localPosition, target, strength, delta);
		Vector3 offset = mTrans.localPosition - before;
		if (mPanel != null)
		{
			Vector4 cr = mPanel.clipRange;
			cr.x -= offset.x;
			cr.y -= offset.y;
			mPanel.clipRange = cr;
		}
		if (mDrag != null) mDrag.UpdateScrollbars(false);
		if ((target - mTrans.localPosition).magnitude < 0.001f)
		{
			enabled = false;
			if (onFinished != null) onFinished();
		}
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		if (!sp.enabled) sp.enabled = true;
		return sp;
	}
}
