using System;
using com.fenbenix.objectmodel;


namespace com.fenbenix.td.model {
	public class DeckSlot : DynamicObservableObject<DeckSlot> {
		UpdatableDictionary<string, Card> _cardDict;
		int _index;
		string _cardId;
		Card _card;

		public DeckSlot(UpdatableDictionary<string, Card> cardDict) { _cardDict = cardDict; }

		[UpdateProperty]
		public int Index {
			get { return _index; }
			set {
				if (_index != value) {
					_index = value;
				}
				OnNotifyChange("Index");
			}
		}

		[UpdateProperty]
		public string CardId {
			get { return _cardId; }
			set {
				if (_cardId != value) {
					_cardId = value;
				}
				OnNotifyChange("CardId");
			}
		}
		
		/// <summary>
		/// Looks the card up again whenever CardId no longer matches the cached card's Id. Returns
		/// null for an empty CardId, an id missing from the collection, or no collection.
		/// </summary>
		public Card Card {
			get {
				var cardId = CardId;
				if (String.IsNullOrEmpty(cardId))
					_card = null;
				else if (_card == null || cardId != _card.Id)
					if (_cardDict == null || !_cardDict.TryGetValue(cardId, out _card))
						_card = null;
				return _card;
			}
		}

		public override string ToString() { return string.Format("[DeckSlot: Index={0}, CardId={1}]", Index, CardId); }
	}
}
