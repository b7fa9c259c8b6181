// Stand-in for UnityEngine.Input (Unity engine): no device; the state is what a host or a test sets through Input.Simulate*.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static int downFrame = -1, upFrame = -1;
		public static Vector3 mousePosition { get; set; }
		public static bool multiTouchEnabled { get; set; }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static int touchCount { get { return 0; } }
		public static Vector3 acceleration { get { return Vector3.zero; } }
		public static string inputString { get; set; } = "";
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool anyKeyDown { get { Expire(); return down.Count > 0; } }

		/// Presses or releases a key (or Mouse0..Mouse6) for the frames that follow: a press is
		/// down in the frame it happens and the next, a release up likewise.
		public static void Simulate(KeyCode key, bool pressed)
		{
			Expire();
			if (pressed && held.Add(key)) { down.Add(key); downFrame = Time.frameCount; }
			if (!pressed && held.Remove(key)) { up.Add(key); upFrame = Time.frameCount; }
		}

		/// No key held or pressed, the mouse at the origin (a fresh engine).
		internal static void ResetState() { held.Clear(); down.Clear(); up.Clear(); downFrame = upFrame = -1; mousePosition = Vector3.zero; inputString = ""; }

		static void Expire()
		{
			if (downFrame != Time.frameCount && downFrame != Time.frameCount - 1) down.Clear();
			if (upFrame != Time.frameCount && upFrame != Time.frameCount - 1) up.Clear();
		}

		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { Expire(); return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { Expire(); return up.Contains(key); }
		public static bool GetKey(string name) { return GetKey(Parse(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(Parse(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(Parse(name)); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		/// <summary>
		/// Every axis reads 0 and the name is ignored; Unity reads the configured axis and throws
		/// ArgumentException for a name not set up.
		/// </summary>
		public static float GetAxis(string axisName) { return 0f; }
		public static float GetAxisRaw(string axisName) { return 0f; }
		/// <summary>
		/// Every button reads unpressed here, whatever the name; Unity throws ArgumentException for
		/// a button not set up.
		/// </summary>
		public static bool GetButton(string buttonName) { return false; }
		public static bool GetButtonDown(string buttonName) { return false; }
		public static bool GetButtonUp(string buttonName) { return false; }

		/// <summary>
		/// A name that is no KeyCode member gives None, read as unpressed; Unity throws
		/// ArgumentException for an unknown key name.
		/// </summary>
		static KeyCode Parse(string name)
		{
			if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
			return System.Enum.TryParse(name, true, out KeyCode k) ? k : KeyCode.None;
		}
	}
}
