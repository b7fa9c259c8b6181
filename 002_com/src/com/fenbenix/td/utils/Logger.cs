using com.fenbenix.td.logger;

namespace com.fenbenix.td.utils
{
	/// <summary>
	/// The game's logging entry point. Every message is handed on to LoggerInstance, which writes
	/// it to the Unity log and to the console panel when one is attached.
	/// </summary>
	public static class Logger
	{
		public static void LogInfo(string message)
		{
			LoggerInstance.LogInfo(message);
		}

		public static void LogWarning(string message)
		{
			LoggerInstance.LogWarning(message);
		}

		public static void LogError(string message)
		{
			LoggerInstance.LogError(message);
		}

		/// <summary>
		/// The condition names the failure, as the callers write it (null == go, "No GameObject
		/// found..."): the message is logged as an error when the condition is true.
		/// </summary>
		public static void Assert(bool failed, string message)
		{
			if (failed)
			{
				LoggerInstance.LogError(message);
			}
		}
	}
}
