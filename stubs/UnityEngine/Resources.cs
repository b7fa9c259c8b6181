// Stand-in for UnityEngine.Resources and TextAsset (Unity engine): reads the game's data from Assets/Resources, found from the working folder upward.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] data = new byte[0];
		public TextAsset() { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(string name, byte[] data) { this.name = name; this.data = data; }
		public string text { get { return Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
	}

	public static class Resources
	{
		static readonly string[] extensions = { "", ".txt", ".xml", ".json", ".bytes", ".csv", ".htm", ".html", ".yaml" };
		/// Stand-ins for assets the game cannot go on without (prefabs): path -> factory. Empty means Unity's null for a missing asset.
		public static readonly Dictionary<string, Func<Object>> Placeholders = new Dictionary<string, Func<Object>>();

		/// The Assets/Resources folder, from the working folder or the program's folder upward.
		public static string Root
		{
			get
			{
				foreach (string start in new[] { Environment.CurrentDirectory, AppContext.BaseDirectory })
					for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
					{
						string candidate = Path.Combine(d.FullName, "Assets", "Resources");
						if (Directory.Exists(candidate)) return candidate;
					}
				return null;
			}
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (Placeholders.TryGetValue(path, out Func<Object> make))
			{
				Object o = make();
				// A prefab is an asset, not a scene object: built inactive (no Awake), it leaves the scene and stands active, so its copies wake.
				if (o is GameObject prefab) { foreach (Transform t in prefab.transform.Subtree()) GameObject.all.Remove(t.gameObject); prefab.activeSelfValue = true; }
				return systemTypeInstance.IsInstanceOfType(o) ? o : null;
			}
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) || Root == null) return null;
			foreach (string ext in extensions)
			{
				string file = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar) + ext);
				if (File.Exists(file)) return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
			}
			return null;
		}
		public static Object[] LoadAll(string path) { return new Object[0]; }
		public static Object[] LoadAll(string path, Type systemTypeInstance) { return new Object[0]; }
		public static Object[] FindObjectsOfTypeAll(Type type) { return Object.FindObjectsOfType(type); }
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
		public static void UnloadAsset(Object assetToUnload) { }
	}
}
