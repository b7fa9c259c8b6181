// Stand-in for UnityEngine.PlayerPrefs (Unity engine): kept in a JSON file in the folder named by UNITY_PLAYERPREFS_DIR (default ~/.local/share/td-game).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string loadedFrom;

		static string FilePath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "td-game");
				return Path.Combine(dir, "playerprefs.json");
			}
		}

		static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (values == null || loadedFrom != path)
				{
					loadedFrom = path;
					values = new Dictionary<string, object>();
					if (File.Exists(path))
						foreach (var kv in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)))
							values[kv.Key] = kv.Value is long l ? (object)(int)l : kv.Value is double d ? (object)(float)d : kv.Value;
				}
				return values;
			}
		}

		/// <summary>
		/// Each Set writes the whole file at once, whereas Unity keeps changes in memory until Save
		/// is called or the application quits.
		/// </summary>
		static void Put(string key, object value) { Values[key] = value; Save(); }

		public static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
		}

		public static void SetInt(string key, int value) { Put(key, value); }
		public static void SetFloat(string key, float value) { Put(key, value); }
		public static void SetString(string key, string value) { Put(key, value ?? ""); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
	}
}
