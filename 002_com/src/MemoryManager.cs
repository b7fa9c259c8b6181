/*
 * Shows memory and object-count statistics on labels found by name in the scene, refreshing them
 * from LateUpdate on fixed frame intervals when the public flags are set. Awake resolves the
 * labels and fills the list of tracked types before LateUpdate reads them. Heap figures come from
 * two Mono runtime functions and the Unity profiler. On level load the memory label is blanked and
 * unused assets are unloaded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

using com.fenbenix.td.utils.system;


public class MemoryManager : BaseMediator
{
	/// <summary>
	/// This flag turns on the memory labels, refreshed every 60th frame; the flag below turns on
	/// the object tally, refreshed every 120th frame.
	/// </summary>
	public bool memoryInfo = false;
	public bool objectsCountList = false;

	private UILabel _memoryLabel = null;
	private UILabel _heapMemoryUsedLabel = null;
	private UILabel _heapMemoryTotalLabel = null;
	private UITextList _objectsCountList = null;

	/// <summary>
	/// Both imports are resolved in the running executable itself through __Internal and return
	/// byte counts.
	/// </summary>
	[DllImport("__Internal", EntryPoint = "mono_gc_get_used_size")] private static extern long mono_gc_get_used_size();
	[DllImport("__Internal", EntryPoint = "mono_gc_get_heap_size")] private static extern long mono_gc_get_heap_size();

	private List<Type> _types = new List<Type>();

	/// <summary>
	/// Any label whose object is absent stays null, and LateUpdate then skips that label.
	/// </summary>
	public override void Awake ()
	{
		GameObject labelObj = GameObject.Find("FreeMemory");
		if (null != labelObj)
		{
			_memoryLabel = labelObj.GetComponent<UILabel>();
		}
		
		labelObj = GameObject.Find("HeapMemoryUsed");
		if (null != labelObj)
		{
			_heapMemoryUsedLabel = labelObj.GetComponent<UILabel>();
		}

		labelObj = GameObject.Find("HeapMemoryTotal");
		if (null != labelObj)
		{
			_heapMemoryTotalLabel = labelObj.GetComponent<UILabel>();
		}

		labelObj = GameObject.Find("ObjectsCount");
		if ( null != labelObj )
		{
			_objectsCountList = labelObj.GetComponent<UITextList>();
		}

		// Matching is by exact runtime type, so an object whose type only derives from a listed
		// type is not counted.
		_types.Add(typeof(GameEntity));
		_types.Add(typeof(ModifierComponent));
		_types.Add(typeof(AbilityComponent));
		_types.Add(typeof(Affect));
		_types.Add(typeof(OneHitBulletEntity));
		_types.Add(typeof(Collider));
		_types.Add(typeof(SphereCollider));
		_types.Add(typeof(BoxCollider));
		_types.Add(typeof(CapsuleCollider));
	}
	
	public override void LateUpdate ( )
	{	
		base.LateUpdate();

		if ( memoryInfo && Time.frameCount % 60 == 0 ) 
		{
			if ( RuntimePlatform.Android == Application.platform && null != _memoryLabel ) 
			{
				_memoryLabel.text = SysUtilsProxy.Instance.sysInfo.memUsed + " M";;
			}

			if ( null != _heapMemoryUsedLabel)
			{
				// Byte counts are integer-divided by 1,048,576, so the value is truncated:
				// 5,767,168 bytes shows as 5 M.
				_heapMemoryUsedLabel.text = "Use: " + (mono_gc_get_used_size() / (1024*1024)).ToString("0") + " M/ " + (Profiler.usedHeapSize / (1024*1024)).ToString("0") + " M";
			}

			if ( null != _heapMemoryTotalLabel)
			{
				_heapMemoryTotalLabel.text = "Tot: " + (mono_gc_get_heap_size() / (1024*1024)).ToString("0") + " M";
			}		
		}
		if ( objectsCountList && Time.frameCount % 120 == 0 )
		{
			CalculateObjectsCount();
		}
	}

	private void OnLevelWasLoaded(int level) 
	{
		if ( null != _memoryLabel )
		{
			_memoryLabel.text = string.Empty;
		}

		Resources.UnloadUnusedAssets();

		SysUtilsProxy.GetMemoryInfo();
	}

	public void CleanUp()
	{
	}

	private void CalculateObjectsCount( )
	{
		if ( null == _objectsCountList )
		{
			return;
		}

		// Every loaded object of any type is fetched, then filtered against the tracked list and
		// tallied under the type's full name.
		UnityEngine.Object[] objectsInScene = UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.Object));
		
		Dictionary<string, int> objectsCount = new Dictionary<string, int>();
		
		foreach (UnityEngine.Object o in objectsInScene)
		{
			string fullName = o.GetType().ToString();
			
			if ( _types.Contains(o.GetType()) )
			{
				if (objectsCount.ContainsKey(fullName))
				{
					objectsCount[fullName]++;
				}
				else
				{
					objectsCount[fullName] = 1;
				}
			} 
		}
		
		List<KeyValuePair<string, int>> sortedByValueDescending = new List<KeyValuePair<string, int>>(objectsCount);
		
		sortedByValueDescending.Sort
		(
		 	delegate ( KeyValuePair<string, int> firstPair ,  KeyValuePair<string, int> nextPair ) 
			{ 
				// The arguments are reversed so larger counts come first: counts 3, 7 and 1
				// display as 7, 3 and 1.
				return nextPair.Value.CompareTo(firstPair.Value); 
			}
		);
		
		// The list is rebuilt from scratch on each pass, so a scan that finds no tracked objects
		// leaves it empty.
		_objectsCountList.Clear();
		
		foreach (KeyValuePair<string, int> keyVal in sortedByValueDescending)
		{
			_objectsCountList.Add(keyVal.Key + ": " + keyVal.Value);
		}
	}

}
