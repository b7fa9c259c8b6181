/*
 * Base description of a loadable resource: its name, type, loaded data, loading flags and a
 * ResourceLoaded event. The default load methods only set IsLoading and raise ResourceLoaded at
 * once. They set neither ResourceData nor IsLoaded, and the virtual path and extension hooks
 * return fixed defaults.
 */
namespace com.fenbenix.td.core.resources
{
	using System;
	using System.Collections;
	using System.Runtime.CompilerServices;
	
	using System.Xml.Serialization;

	using UnityEngine;
	using JsonFx.Json;

	using com.fenbenix.td.utils;
	
	[Serializable]
    public class Resource
    {
		public event EventHandler ResourceLoaded;

		public bool isExternal;
		public string resourceName;
		public ResourceTypes resourceType;
		public object ResourceData { get; set; }
		
		public bool IsLoading { get; protected set; }
		public bool IsLoaded { get; protected set; }
		
		public Resource()
		{ 
			resourceType = ResourceTypes.Unknown;
			IsLoading = IsLoaded = false;
		}
		
		public Resource(string name, ResourceTypes type)
		{
			// An empty name leaves resourceName unset, so it stays null.
			if (name.Length > 0)
			{
				resourceName = name;
			}
			// Only types below 22 are kept; a larger value, such as one cast from an integer,
			// becomes Unknown.
			if ((int)type < 22)
			{
				resourceType = type;
			}
			else
			{
				resourceType = ResourceTypes.Unknown;
			}
		}
		
		protected virtual string ResourcePath()
		{
			return "Assets/Resources/"; 
		}
		
		protected virtual string ResourceExtention()
		{
			return string.Empty;
		}
		
		public virtual bool LoadResource()
		{
			IsLoading = true;
			if(null != ResourceLoaded)
               ResourceLoaded(this, EventArgs.Empty);
			return true;
		}
		
		/// <summary>
		/// As an iterator, none of this runs, not even the log call, until the enumerator is
		/// stepped, for example by StartCoroutine.
		/// </summary>
		public virtual IEnumerator ExternalLoadResource(string url)
		{
			Logger.LogInfo("Loading external resource: " + url);
			IsLoading = true;
			if(null != ResourceLoaded)
               ResourceLoaded(this, EventArgs.Empty);
			yield break;
		} 
		
		/// <summary>
		/// An event can be invoked only by its declaring class, so derived types call this to raise
		/// ResourceLoaded.
		/// </summary>
		protected void RaiseResourceLoaded()
		{
			if(null != ResourceLoaded)
               ResourceLoaded(this, EventArgs.Empty);
		}
	}
}
