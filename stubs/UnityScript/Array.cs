// Stand-in for UnityScript.Lang.Array (UnityScript's runtime library): the dynamic, untyped JavaScript-style array.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityScript.Lang
{
	/// <summary>
	/// A growable list of objects with JavaScript's names: length, Push/Pop at the end,
	/// Unshift/Shift at the front. Setting length or an index past the end grows it with nulls.
	/// </summary>
	public class Array : IList
	{
		readonly List<object> items;

		public Array() { items = new List<object>(); }
		public Array(int capacity) { items = new List<object>(capacity); }
		public Array(params object[] values) { items = new List<object>(values ?? new object[0]); }
		public Array(IEnumerable values) { items = new List<object>(); foreach (object v in values) items.Add(v); }

		public int length
		{
			get { return items.Count; }
			set
			{
				if (value < items.Count) items.RemoveRange(value, items.Count - value);
				while (items.Count < value) items.Add(null);
			}
		}

		public object this[int index]
		{
			get { return items[index]; }
			set { if (index >= items.Count) length = index + 1; items[index] = value; }
		}

		public void Add(object value) { items.Add(value); }
		public void AddRange(IEnumerable values) { foreach (object v in values) items.Add(v); }
		/// Appends and returns the new length.
		public int Push(object value) { items.Add(value); return items.Count; }
		/// Removes and returns the last element (null when empty).
		public object Pop()
		{
			if (items.Count == 0) return null;
			object last = items[items.Count - 1];
			items.RemoveAt(items.Count - 1);
			return last;
		}
		/// Removes and returns the first element (null when empty).
		public object Shift()
		{
			if (items.Count == 0) return null;
			object first = items[0];
			items.RemoveAt(0);
			return first;
		}
		/// Puts the values at the front, in order, and returns the new length.
		public int Unshift(params object[] values) { items.InsertRange(0, values); return items.Count; }
		public void RemoveAt(int index) { items.RemoveAt(index); }
		public void Remove(object value) { items.Remove(value); }
		public void Clear() { items.Clear(); }
		public void Reverse() { items.Reverse(); }
		public void Sort() { items.Sort(Comparer.Default.Compare); }
		public Array Concat(params ICollection[] others)
		{
			Array result = new Array(items);
			foreach (ICollection c in others) result.AddRange(c);
			return result;
		}
		public Array Slice(int start, int end)
		{
			if (start < 0) start += items.Count;
			if (end < 0) end += items.Count;
			end = Math.Min(end, items.Count);
			return new Array(end > start ? items.GetRange(start, end - start) : new List<object>());
		}
		public string Join(string separator)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < items.Count; i++) { if (i > 0) sb.Append(separator); sb.Append(items[i]); }
			return sb.ToString();
		}
		public override string ToString() { return Join(","); }

		/// A typed .NET array of the elements.
		public System.Array ToBuiltin(Type type)
		{
			System.Array result = System.Array.CreateInstance(type, items.Count);
			for (int i = 0; i < items.Count; i++) result.SetValue(Boo.Lang.Runtime.RuntimeServices.Coerce(items[i], type), i);
			return result;
		}

		public static implicit operator Array(System.Array values) { return new Array((IEnumerable)values); }

		// IList
		int IList.Add(object value) { items.Add(value); return items.Count - 1; }
		public bool Contains(object value) { return items.Contains(value); }
		public int IndexOf(object value) { return items.IndexOf(value); }
		public void Insert(int index, object value) { items.Insert(index, value); }
		public bool IsFixedSize { get { return false; } }
		public bool IsReadOnly { get { return false; } }
		public int Count { get { return items.Count; } }
		public bool IsSynchronized { get { return false; } }
		public object SyncRoot { get { return this; } }
		public void CopyTo(System.Array array, int index) { ((ICollection)items).CopyTo(array, index); }
		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
	}
}
