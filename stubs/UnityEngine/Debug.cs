// Stand-in for UnityEngine.Debug (Unity engine): log lines go to standard output.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// Every line logged, for a host or a test that wants to read them back.
		public static event Action<string, LogType> Logged;
		/// <summary>
		/// Always true in this stub; Unity gives false in a non-development build.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.Out.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
			Logged?.Invoke(text, type);
		}
		public static void Log(object message) { Write(LogType.Log, message); }
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
		public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		/// <summary>
		/// Does nothing in this stub; Unity pauses the editor.
		/// </summary>
		public static void Break() { }
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
}
