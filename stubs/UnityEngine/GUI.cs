// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI, GUILayout, GUIStyle, GUIContent, GUISkin, GUIUtility, Event): no screen; controls keep nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8,
		DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14, DragExited = 15, ContextClick = 16,
		mouseDown = 0, mouseUp = 1, mouseMove = 2, mouseDrag = 3, keyDown = 4, keyUp = 5, scrollWheel = 6, repaint = 7, layout = 8,
		dragUpdated = 9, dragPerform = 10, ignore = 11, used = 12,
	}

	[Flags]
	public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }

	/// <summary>
	/// A GUI event. Outside OnGUI (and in GUI.SendOnGUI without one) Event.current is a Layout event.
	/// </summary>
	public class Event
	{
		public EventType type;
		public KeyCode keyCode;
		public char character;
		public Vector2 mousePosition;
		public Vector2 delta;
		public int button;
		public int clickCount;
		public EventModifiers modifiers;

		public Event() { type = EventType.Layout; }
		public Event(Event other)
		{
			type = other.type; keyCode = other.keyCode; character = other.character; mousePosition = other.mousePosition;
			delta = other.delta; button = other.button; clickCount = other.clickCount; modifiers = other.modifiers;
		}

		/// <summary>
		/// Outside a GUI pass this stays a Layout event, where Unity gives null outside OnGUI.
		/// </summary>
		public static Event current { get; set; } = new Event();

		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
		public bool isMouse { get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag; } }
		public bool shift { get { return (modifiers & EventModifiers.Shift) != 0; } }
		public bool control { get { return (modifiers & EventModifiers.Control) != 0; } }
		public bool alt { get { return (modifiers & EventModifiers.Alt) != 0; } }
		public bool command { get { return (modifiers & EventModifiers.Command) != 0; } }
		public void Use() { type = EventType.Used; }

		/// Stand-in only: a key-down event for GUI.SendOnGUI.
		public static Event Key(KeyCode keyCode, char character = '\0') { return new Event { type = EventType.KeyDown, keyCode = keyCode, character = character }; }
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
		public Texture2D background;
	}

	public class GUIStyle
	{
		public string name = "";
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public int fontSize;
		public bool wordWrap;
		public bool richText;
		public bool stretchWidth = true;
		public bool stretchHeight;
		public float fixedWidth;
		public float fixedHeight;
		public Vector2 contentOffset;
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public GUIStyleState focused = new GUIStyleState();

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			name = other.name; alignment = other.alignment; fontSize = other.fontSize; wordWrap = other.wordWrap; richText = other.richText;
			stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
			contentOffset = other.contentOffset;
			// Only the normal state is copied; hover, active and focused keep fresh default
			// states, while Unity's copy constructor copies every state of the source.
			normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
		}

		public static GUIStyle none { get { return new GUIStyle(); } }
		public static implicit operator GUIStyle(string styleName) { return GUI.skin.GetStyle(styleName); }

		public override string ToString() { return name; }
	}

	public class GUIContent
	{
		public string text = "";
		public Texture image;
		public string tooltip = "";

		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
		public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
		public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }

		public static GUIContent none { get { return new GUIContent(""); } }
	}

	public class GUISkin : Object
	{
		public GUIStyle box = new GUIStyle { name = "box" };
		public GUIStyle button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
		public GUIStyle label = new GUIStyle { name = "label", wordWrap = true };
		public GUIStyle textField = new GUIStyle { name = "textfield" };
		public GUIStyle textArea = new GUIStyle { name = "textarea", wordWrap = true };
		public GUIStyle toggle = new GUIStyle { name = "toggle" };
		public GUIStyle window = new GUIStyle { name = "window" };
		public GUIStyle scrollView = new GUIStyle { name = "scrollview" };
		public GUIStyle[] customStyles = new GUIStyle[0];

		IEnumerable<GUIStyle> Styles() { return new[] { box, button, label, textField, textArea, toggle, window, scrollView }.Concat(customStyles ?? new GUIStyle[0]); }

		public GUIStyle FindStyle(string styleName) { return Styles().FirstOrDefault(s => s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)); }
		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle style = FindStyle(styleName);
			if (style == null) { Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'"); style = new GUIStyle(); }
			return style;
		}
	}

	public static class GUIUtility
	{
		/// Unity keeps the clipboard in this internal member; the game reaches it by reflection.
		static string systemCopyBuffer { get; set; } = "";
		/// <summary>
		/// These only hold what they are set to; no control here ever takes hot or keyboard focus,
		/// unlike Unity, where the GUI system updates them.
		/// </summary>
		public static int hotControl { get; set; }
		public static int keyboardControl { get; set; }
	}

	/// <summary>
	/// GUI controls with no screen: drawing does nothing, Button is true only for a click queued with
	/// the stand-in-only GUI.ClickNext, and text fields return their text.
	/// </summary>
	public static class GUI
	{
		static GUISkin skinValue;
		static readonly List<string> queuedClicks = new List<string>();

		public static Color color { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static bool changed { get; set; }
		public static int depth { get; set; }
		public static string tooltip { get; set; } = "";
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static GUISkin skin
		{
			get { if (skinValue == null) skinValue = new GUISkin { name = "GameSkin" }; return skinValue; }
			set { skinValue = value; }
		}

		/// Stand-in only: the next Button (GUI or GUILayout) drawn with this text returns true, once.
		public static void ClickNext(string text) { queuedClicks.Add(text ?? ""); }

		internal static bool Clicked(string text)
		{
			if (!enabled) return false;
			int i = queuedClicks.IndexOf(text ?? "");
			if (i < 0) return false;
			queuedClicks.RemoveAt(i);
			changed = true;
			return true;
		}

		/// Stand-in only: runs one GUI pass, calling OnGUI on every live behaviour with the given
		/// event (a Layout event when none) as Event.current.
		public static void SendOnGUI(Event e = null)
		{
			Event previous = Event.current;
			Event.current = e ?? new Event();
			try
			{
				foreach (GameObject go in GameObject.all.ToArray())
				{
					if (go.destroyed || !go.activeInHierarchy) continue;
					foreach (Component c in go.components.ToArray())
						if (c is MonoBehaviour m && !m.destroyed && m.enabled && m.started) Engine.Call(m, "OnGUI", null, false);
				}
			}
			finally { Event.current = previous; }
		}

		public static void Box(Rect position, string text) { }
		public static void Box(Rect position, string text, GUIStyle style) { }
		public static void Box(Rect position, GUIContent content) { }
		public static void Box(Rect position, Texture image) { }
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, GUIContent content) { }
		public static void Label(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image) { }
		/// <summary>
		/// No click can be queued for an image-only button, so it is always false.
		/// </summary>
		public static bool Button(Rect position, string text) { return Clicked(text); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Clicked(text); }
		public static bool Button(Rect position, GUIContent content) { return Clicked(content == null ? "" : content.text); }
		public static bool Button(Rect position, Texture image) { return false; }
		public static bool Toggle(Rect position, bool value, string text) { return Clicked(text) ? !value : value; }
		public static string TextField(Rect position, string text) { return text; }
		public static string TextField(Rect position, string text, int maxLength) { return Clip(text, maxLength); }
		public static string TextField(Rect position, string text, GUIStyle style) { return text; }
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return Clip(text, maxLength); }
		/// <summary>
		/// The scroll position comes back unchanged, because nothing here can scroll.
		/// </summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }

		internal static string Clip(string text, int maxLength)
		{
			return text != null && maxLength > 0 && text.Length > maxLength ? text.Substring(0, maxLength) : text;
		}
	}

	public sealed class GUILayoutOption
	{
		internal enum Type { fixedWidth, fixedHeight, minWidth, maxWidth, minHeight, maxHeight, stretchWidth, stretchHeight }
		internal readonly Type type;
		internal readonly object value;
		internal GUILayoutOption(Type type, object value) { this.type = type; this.value = value; }
	}

	/// <summary>
	/// Automatic-layout GUI with no screen: areas, groups and spaces keep nothing.
	/// </summary>
	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, string text) { }
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void FlexibleSpace() { }
		public static void Space(float pixels) { }

		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Label(GUIContent content, params GUILayoutOption[] options) { }
		public static void Label(Texture image, params GUILayoutOption[] options) { }
		public static void Box(string text, params GUILayoutOption[] options) { }
		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Clicked(text); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Clicked(text); }
		public static bool Button(GUIContent content, params GUILayoutOption[] options) { return GUI.Clicked(content == null ? "" : content.text); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Clicked(text) ? !value : value; }
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return GUI.Clip(text, maxLength); }
		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }

		/// <summary>
		/// No control reads these options, so widths, heights and expansion have no effect here.
		/// </summary>
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Type.fixedWidth, width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Type.fixedHeight, height); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(GUILayoutOption.Type.minWidth, minWidth); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(GUILayoutOption.Type.maxWidth, maxWidth); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(GUILayoutOption.Type.minHeight, minHeight); }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(GUILayoutOption.Type.maxHeight, maxHeight); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(GUILayoutOption.Type.stretchWidth, expand ? 1 : 0); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(GUILayoutOption.Type.stretchHeight, expand ? 1 : 0); }
	}
}
