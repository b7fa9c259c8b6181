/*
 * A dictionary wrapper that raises ObservableObject change notifications whenever its contents
 * change. Reads pass straight to the inner Dictionary without notifying. Adding and removing raise
 * both the Count and indexer names, while the indexer setter raises only the indexer name. Locking
 * and unlocking notifications is passed on to every stored value that is itself an
 * ObservableObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace com.fenbenix.objectmodel
{
	/// <summary>
	/// Observable version of dictionary.
	/// </summary>
	/// <typeparam name="TKey">Type of key.</typeparam>
	/// <typeparam name="TValue">Type of value.</typeparam>
	public class ObservableDictionary<TKey, TValue> : ObservableObject, IValueEnumerable, IDictionary<TKey, TValue>
	{
		/// <summary>
		/// Property names passed to listeners. "Item[]" stands for any indexer entry.
		/// </summary>
		public const string COUNT = "Count";
		public const string INDEXER = "Item[]";

		private Dictionary<TKey, TValue> _innerDict;

		public ObservableDictionary()
		{
			_innerDict = new Dictionary<TKey, TValue>();
		}

		/// <summary>
		/// The generic enumerator is implemented explicitly, while the public GetEnumerator below
		/// returns the non-generic one; both enumerate the inner dictionary.
		/// </summary>
		IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
		{
			return _innerDict.GetEnumerator();
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate key before the notification line, so no event is
		/// raised for it.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			_innerDict.Add(key, value);
			OnNotifyChange(COUNT, INDEXER);
		}

		public bool ContainsKey(TKey key)
		{
			return _innerDict.ContainsKey(key);
		}

		/// <summary>
		/// Notifies only when a key was actually removed.
		/// </summary>
		public bool Remove(TKey key)
		{
			if ( _innerDict.Remove(key) )
			{
				OnNotifyChange(COUNT, INDEXER);
				return true;
			}

			return false;
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			return _innerDict.TryGetValue(key, out value);
		}

		public TValue this[TKey key]
		{
			get { return _innerDict[key]; }
			// Adds or replaces the entry and raises only the indexer name.
			set
			{
				_innerDict[ key ] = value;
				OnNotifyChange(INDEXER);
			}
		}

		public ICollection<TKey> Keys
		{
			get { return _innerDict.Keys; }
		}

		public ICollection<TValue> Values
		{
			get { return _innerDict.Values; }
		}

		public IEnumerator GetEnumerator()
		{
			return _innerDict.GetEnumerator();
		}

		/// <summary>
		/// Goes through the ICollection interface to add a key/value pair, then raises the same two
		/// names as Add.
		/// </summary>
		public void Add(KeyValuePair<TKey, TValue> item)
		{
            ((ICollection<KeyValuePair<TKey, TValue>>)_innerDict).Add(item);
			OnNotifyChange(COUNT, INDEXER);
		}

		public void Clear()
		{
			// Clearing an empty dictionary raises no notification.
			if ( _innerDict.Count > 0 )
			{
				_innerDict.Clear();
				OnNotifyChange(COUNT, INDEXER);
			}
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
            return ((ICollection<KeyValuePair<TKey, TValue>>)_innerDict).Contains(item);
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
            ((ICollection<KeyValuePair<TKey, TValue>>)_innerDict).CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Removes only when both key and value match the pair, and notifies only on success.
		/// </summary>
		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
            bool result = ((ICollection<KeyValuePair<TKey, TValue>>)_innerDict).Remove(item);
			if ( result )
			{
				OnNotifyChange(COUNT, INDEXER);
			}
			return result;
		}

		public int Count
		{
			get { return _innerDict.Count; }
		}

		public bool IsReadOnly
		{
            get { return ((ICollection<KeyValuePair<TKey, TValue>>)_innerDict).IsReadOnly; }
		}

		/// <summary>
		/// Exposes the values without their keys, for IValueEnumerable consumers.
		/// </summary>
		public IEnumerable GetValueEnumerable()
		{
			return _innerDict.Values;
		}

		/// <summary>
		/// Locks this object first, then each value that is an ObservableObject, so nested objects
		/// hold back their notifications too.
		/// </summary>
		public override void LockNotification()
		{
			base.LockNotification();
			if ( _innerDict.Count > 0 )
			{
				foreach ( TValue value in _innerDict.Values )
				{
					if ( value is ObservableObject )
					{
						( value as ObservableObject ).LockNotification();
					}
				}
			}
		}

		/// <summary>
		/// Unlocks each ObservableObject value with the same raise flag.
		/// </summary>
		protected override void OnUnlockNotification(bool raise)
		{
			if ( _innerDict.Count > 0 )
			{
				foreach ( TValue value in _innerDict.Values )
				{
					if ( value is ObservableObject )
					{
						( value as ObservableObject ).UnlockNotification(raise);
					}
				}
			}
		}

		/// <summary>
		/// Produces a debug string such as "[ObservableDictionary`2", then one " [Key = k, Value =
		/// v]" line per entry, then "]".
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder("[" + GetType().Name);
			if ( _innerDict.Count > 0 )
			{
				foreach ( var pr in _innerDict )
				{
					sb.AppendLine();
					sb.Append(string.Format(" [Key = {0}, Value = {1}]", pr.Key, pr.Value));
				}
				sb.AppendLine();
			}
			sb.Append("]");

			return sb.ToString();
		}
	}
}
