/*
 * Helpers that copy part of an array, or join several arrays end to end, into a new array.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;

public static class ArrayUtils
{
	public static T[] SubArray<T>(this T[] data, int index, int length)
	{
	    T[] result = new T[length];
	    Array.Copy(data, index, result, 0, length);
		
	    return result;
	}
	
	public static T[] ConcatArrays<T>(params T[][] list)
	{
		// The result is sized from all input lengths: [1,2] and [3] give length 3, copied at
		// offsets 0 and 2.
		var result = new T[list.Sum(a => a.Length)];
		
		int offset = 0;
		
		for (int x = 0; x < list.Length; x++)
		{
			list[x].CopyTo(result, offset);
			
			offset += list[x].Length;
		}
		
		return result;
	}
}
