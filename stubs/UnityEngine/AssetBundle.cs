// Stand-in for UnityEngine.AssetBundle (Unity engine): no bundles exist here, so every load yields null.
using System;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		public Object mainAsset { get { return null; } }
		public bool Contains(string name) { return false; }
		public Object Load(string name) { return null; }
		public Object Load(string name, Type type) { return null; }
		public Object[] LoadAll() { return new Object[0]; }
		public Object[] LoadAll(Type type) { return new Object[0]; }
		/// Drops the bundle; with unloadAllLoadedObjects its assets would go too (there are none).
		public void Unload(bool unloadAllLoadedObjects) { DestroyNow(); }

		public static AssetBundle CreateFromFile(string path) { return null; }
	}
}
