using System;
using System.Collections.Generic;

namespace com.fenbenix.td.utils.pool
{
	/// <summary>
	/// Keeps free and busy objects. GetFreeObject takes the first free object that fits and marks
	/// it busy; when none fits, the creator builds a new one (a null result is not kept).
	/// ReleaseObject hands an object back. Destroyed Unity objects are dropped from the free list.
	/// </summary>
	public class ObjectPool<T>
	{
		protected readonly ICreation<T> _creator;
		protected readonly LinkedList<T> _free = new LinkedList<T>();
		protected readonly List<T> _busy = new List<T>();

		public ObjectPool(ICreation<T> creator)
			: this(creator, null)
		{
		}

		public ObjectPool(ICreation<T> creator, IEnumerable<T> source)
		{
			_creator = creator;
			AddSource(source);
		}

		/// <summary>Number of objects the pool holds, free and busy.</summary>
		public int Size
		{
			get { return _free.Count + _busy.Count; }
		}

		public int BusyCount
		{
			get { return _busy.Count; }
		}

		public List<T> BusyObjects
		{
			get { return _busy; }
		}

		public List<T> AllObjects
		{
			get
			{
				List<T> all = new List<T>(_free);
				all.AddRange(_busy);
				return all;
			}
		}

		/// <summary>Adds objects as free ones.</summary>
		public void AddSource(IEnumerable<T> source)
		{
			if (null == source)
				return;

			foreach (T item in source)
			{
				if (!IsDead(item) && !_free.Contains(item) && !_busy.Contains(item))
					_free.AddLast(item);
			}
		}

		/// <summary>Adds one object as a free one (an object made outside the pool).</summary>
		public void AddFree(T obj)
		{
			if (null == obj || IsDead(obj) || _free.Contains(obj) || _busy.Contains(obj))
				return;

			_free.AddLast(obj);
		}

		public T GetFreeObject()
		{
			return GetFreeObject(null, null, false);
		}

		public T GetFreeObject(object arg)
		{
			return GetFreeObject(null, arg, true);
		}

		public T GetFreeObject(Func<T, bool> filter, object arg)
		{
			return GetFreeObject(filter, arg, true);
		}

		private T GetFreeObject(Func<T, bool> filter, object arg, bool withArg)
		{
			LinkedListNode<T> node = _free.First;
			while (null != node)
			{
				LinkedListNode<T> next = node.Next;
				if (IsDead(node.Value))
				{
					_free.Remove(node);
				}
				else if (null == filter || filter(node.Value))
				{
					_free.Remove(node);
					TakeObject(node.Value);
					return node.Value;
				}
				node = next;
			}

			if (null == _creator)
				return default(T);

			T created = withArg ? _creator.Create(arg) : _creator.Create();
			if (null == created || IsDead(created))
				return default(T);

			TakeObject(created);
			return created;
		}

		/// <summary>Hands a busy object back to the free ones.</summary>
		public virtual void ReleaseObject(T obj)
		{
			if (null == obj)
				return;

			if (_busy.Remove(obj) && !IsDead(obj))
				_free.AddLast(obj);
		}

		public virtual void Clear()
		{
			_free.Clear();
			_busy.Clear();
		}

		protected virtual void TakeObject(T obj)
		{
			_busy.Add(obj);
		}

		/// <summary>True for a Unity object that has been destroyed.</summary>
		protected static bool IsDead(T obj)
		{
			UnityEngine.Object unityObject = obj as UnityEngine.Object;
			return null != (object)unityObject && unityObject == null;
		}
	}
}
