using System;
using System.Collections.Generic;

public static class CloneUtils
{
	/// <summary>
	/// A new array of the same length. Items that are ICloneable are copied through their own
	/// Clone; other items (enums, numbers) are copied as they are. Null gives null.
	/// </summary>
	public static T[] CloneArray<T>(T[] source)
	{
		if (source == null)
			return null;

		T[] result = new T[source.Length];
		for (int i = 0; i < source.Length; i++)
			result[i] = CloneItem(source[i]);

		return result;
	}

	/// <summary>
	/// A new list whose items are copied as in CloneArray. Null gives null.
	/// </summary>
	public static List<T> CloneList<T>(List<T> source)
	{
		if (source == null)
			return null;

		List<T> result = new List<T>(source.Count);
		for (int i = 0; i < source.Count; i++)
			result.Add(CloneItem(source[i]));

		return result;
	}

	private static T CloneItem<T>(T item)
	{
		ICloneable cloneable = item as ICloneable;
		return cloneable != null ? (T)cloneable.Clone() : item;
	}
}
