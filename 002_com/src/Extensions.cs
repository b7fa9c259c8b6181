/*
 * Adds a depth-first search by name to Transform, used to find named objects inside prefab
 * instances.
 */
using UnityEngine;

public static class Extensions
{
	/// <summary>
	/// Checks the target itself, then each child in index order recursively, returning the first
	/// match or null.
	/// </summary>
	public static Transform Search( this Transform target, string name )
	{
		if( target.name == name )
			return target;
		for ( int i = 0; i < target.childCount; ++i ) 
		{
			Transform result = Search(target.GetChild(i), name);
			if( result != null )
				return result;
		}
		return null;
	}
}
