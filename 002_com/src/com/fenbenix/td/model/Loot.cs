/*
 * Observable record of one reward: its description, kind, type, state and the cards it grants.
 * Each setter stores a differing value and then raises its own change notification, even when the
 * value is unchanged. Cards is a dictionary keyed by each card's Id property and can be replaced
 * as a whole.
 */
using com.fenbenix.objectmodel;
using com.fenbenix.td.core;


namespace com.fenbenix.td.model {
	public class Loot : DynamicObservableObject<Loot> {
		private string _description = string.Empty;
		private LootKinds _kind;
		/// <summary>
		/// Type starts as Booster rather than the enum's default value.
		/// </summary>
		private LootTypes _type = LootTypes.Booster;
		private LootStates _state;
		/// <summary>
		/// Starts as an empty dictionary keyed by the cards' Id property, so Cards is not null
		/// unless null is assigned.
		/// </summary>
		private UpdatableDictionary<string, Card> _cards = new UpdatableDictionary<string, Card>("Id");

		[UpdateProperty]
		public string Description {
			get { return _description; }
			set {
				if (_description != value) {
					_description = value;
				}
				OnNotifyChange("Description");
			}
		}

		[UpdateProperty]
		public LootKinds Kind {
			get { return _kind; }
			set {
				if (_kind != value) {
					_kind = value;
				}
				OnNotifyChange("Kind");
			}
		}

		[UpdateProperty]
		public LootTypes Type {
			get { return _type; }
			set {
				if (_type != value) {
					_type = value;
				}
				OnNotifyChange("Type");
			}
		}

		[UpdateProperty]
		public LootStates State {
			get { return _state; }
			set {
				if (_state != value) {
					_state = value;
				}
				OnNotifyChange("State");
			}
		}

		[UpdateProperty]
		public UpdatableDictionary<string, Card> Cards {
			get { return _cards; }
			// Replaces the whole dictionary reference; reassigning the same dictionary still fires
			// the "Cards" notification.
			set {
				if (_cards != value) {
					_cards = value;
				}
				OnNotifyChange("Cards");
			}
		}

		public override string ToString() {
			return string.Format("[Loot: Description={0}, Kind={1}, Type={2}, State={3}, Cards={4}]", Description, Kind, Type, State, Cards);
		}
	}
}
