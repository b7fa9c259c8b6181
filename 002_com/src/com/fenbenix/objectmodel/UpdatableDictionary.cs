/*
 * Lets a keyed collection be changed in place by a difference tree. Each child node names one
 * entry by key and either removes it or updates or creates its value through Updater. A node whose
 * action is Set clears the dictionary first, so its children become the whole contents; other
 * actions merge into the existing entries.
 */
using System;
using System.Collections.Generic;

namespace com.fenbenix.objectmodel
{
	public interface IUpdatable
	{
		void UpdateFrom(DifferenceTreeNode node);
	}

	public class UpdatableDictionary<TKey,TValue> : ObservableDictionary<TKey,TValue>, IUpdatable
	{
		private Func<DifferenceTreeNode, TKey> _keyTaker;
		private Func<TKey, TValue> _creator;

		private Updater _keyUpdater = Updater.GetUpdater(typeof(TKey));

		public UpdatableDictionary() : base()
		{
			KeyPropertyName = "Id";
		}

		public UpdatableDictionary(string keyPropertyName) : base()
		{
			KeyPropertyName = keyPropertyName;
		}

		public UpdatableDictionary(string keyPropertyName, Func<TKey, TValue> creator) : base()
		{
			KeyPropertyName = keyPropertyName;
			_creator = creator;
		}

		public UpdatableDictionary(Func<DifferenceTreeNode, TKey> keyTaker) : this()
		{
			_keyTaker = keyTaker;
		}

		public UpdatableDictionary(Func<TKey, TValue> creator, Func<DifferenceTreeNode, TKey> keyTaker) : this()
		{
			_keyTaker = keyTaker;
			_creator = creator;
		}

		public string KeyPropertyName { get; protected set; }

		/// <summary>
		/// Without a creator, TValue needs a parameterless constructor.
		/// </summary>
		protected virtual TValue CreateItem(TKey key)
		{
			if (_creator != null)
				return _creator(key);

			return (Activator.CreateInstance<TValue>());
		}

		/// <summary>
		/// Without a key function, reads the child named by KeyPropertyName, which defaults to Id,
		/// and parses it with the updater for TKey.
		/// </summary>
		private TKey KeyFromNode(DifferenceTreeNode node)
		{
			if (_keyTaker != null)
				return _keyTaker(node);

			var key = _keyUpdater.UpdateOrParse(node[KeyPropertyName], null);
			return (TKey)key;
		}

		public void UpdateFrom(DifferenceTreeNode node)
		{
			if (node.Action == NodeActions.Set)
				Clear();
			
			if (node.ChildCount == 0) return;

			foreach (DifferenceTreeNode c in node.Children)
			{
				var id = KeyFromNode(c);
				if (c.Action == NodeActions.Remove)
					Remove(id);
				else
				{
					TValue item;
					if (!TryGetValue(id, out item))
						Add(id, Updater.Update(c, CreateItem(id)));
					else
					{
						this[id] = Updater.Update(c, item);
					}
				}
			}
		}
	}
}
