/*
 * Maps slot indexes to DeckSlot items, with the slot's Index named as the key property. New slots
 * are created with the shared card collection so they can resolve their card ids. Order caches the
 * slots sorted by index and is dropped on every change notification.
 */
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.objectmodel;


namespace com.fenbenix.td.model {
	public class Deck : UpdatableDictionary<int, DeckSlot> {
		UpdatableDictionary<string, Card> _collection;
		DeckSlot[] _orderArray;

		public Deck() : this(null) { }
		public Deck(UpdatableDictionary<string, Card> collection) : base("Index") { _collection = collection; }

		/// <summary>
		/// Слоты колоды, возвращаются в порядке возрастания индекса.
		/// </summary>
		public IEnumerable<DeckSlot> Order {
			get {
				if (_orderArray == null) {
					_orderArray = Values.OrderBy(ds => ds.Index).ToArray();
				}
				return _orderArray;
			}
		}

		protected override DeckSlot CreateItem(int key) { return new DeckSlot(_collection) { Index = key }; }

		protected override void OnNotifyChange(params string[] propertyNames) {
			// Cleared before the base call, so anything reading Order during the notification gets
			// a rebuilt order.
			_orderArray = null;
			base.OnNotifyChange(propertyNames);
		}
	}
}
