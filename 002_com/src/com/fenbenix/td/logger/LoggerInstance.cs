/*
 * A static logger with four levels. Each call writes a timestamped line to the Unity console, and
 * also forwards the line to the registered LogTarget when one is set and the level passes the
 * filter.
 */
using UnityEngine;

namespace com.fenbenix.td.logger
{
    public static class LoggerInstance
    {
        public static ILogTarget LogTarget { get; set; }

        /// <summary>
        /// Never assigned here, so it keeps the enum's default value.
        /// </summary>
        private static TraceLevels _traceLevel;

        public static void LogInfo(string str)
        {
            Append(str, "INFO", TraceLevels.INFO);
            Debug.Log("[" + GetTime() + "] " + "INFO" + ": " + str);
        }

        public static void LogDebug(string str)
        {
            Append(str, "DEBUG", TraceLevels.DEBUG);
            Debug.Log("[" + GetTime() + "] " + "DEBUG" + ": " + str);
        }

        public static void LogWarning(string str)
        {
            Append(str, "WARNING", TraceLevels.WARNING);
            Debug.LogWarning("[" + GetTime() + "] " + "WARNING" + ": " + str);
        }

        public static void LogError(string str)
        {
            Append(str, "ERROR", TraceLevels.ERROR);
            Debug.LogError("[" + GetTime() + "] " + "ERROR" + ": " + str);
        }

        private static void Append(string str, string prefix, TraceLevels traceLevel)
        {
            // Only levels strictly greater than _traceLevel reach the target; the Unity console
            // line is written in every case.
            if (LogTarget != null && _traceLevel < traceLevel)
            {
                LogTarget.Append("[" + GetTime() + "] " + prefix + ": " + str);
            }
        }

        private static string GetTime()
        {
            // Seconds since startup with two decimals, so 12.3456 becomes 12.35.
            return string.Format("{0:F2}", Time.time);
        }
    }
}
