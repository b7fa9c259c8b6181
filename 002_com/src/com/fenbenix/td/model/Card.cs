/*
 * Holds one card's values (key, evolution level, fuse level, evolution bonus, date, status) as
 * observable properties whose setters raise change notifications. Params is built on demand and
 * kept until an EvolLevel or Power notification clears it or the static ParamsVersion moves past
 * this card's stored version. EffectiveCoef combines three percentage boosts from Params and
 * EvolBonus, and CompareTo orders cards by that value.
 */
using System;
using com.fenbenix.objectmodel;
using com.fenbenix.td.core;
using com.fenbenix.td.resource;


namespace com.fenbenix.td.model {
	public class Card : DynamicObservableObject<Card>, ICloneable, IComparable<Card> {
		/// <summary>
		/// Values of Status: New until the collection screen has shown the card, then 1 (seen).
		/// </summary>
		public static class States {
			public const int New = 0;
		}

		private string                _id = string.Empty;
		private Cards                 _key = Cards.None;
		private SecureInt32           _evolLevel = SecureInt32.Zero;

		private SecureFloat           _fuseLevel = SecureFloat.Zero;
		private float                 _evolBonus;
		private long                  _date;
		private int                   _status;

		private CardParams            _params;

		public Card() : base() {
			// Set before the handler is attached, so this first Power notification does not reach
			// it; _params is still null anyway.
			FuseLevel = 1;

			PropertiesChanged += Card_PropertiesChanged;
		}

		// Увеличивается при необходимости сбросить кэш Params
		public static int ParamsVersion = 0;
		/// <summary>
		/// Version the cached _params was built against; Params compares it with the static
		/// ParamsVersion.
		/// </summary>
		private int _currentParamsVersion = 0;

		[UpdateProperty]
		public string Id {
			get { return _id; }
			set {
				// Unlike the other setters, Id notifies only when the value actually changes.
				if (_id != value) {
					_id = value;
					OnNotifyChange("Id");
				}
			}
		}

		[UpdateProperty]
		public Cards Key {
			get { return _key; }
			set {
				if (_key != value) {
					_key = value;
				}
				OnNotifyChange("Key");
			}
		}

		[UpdateProperty]
		public int EvolLevel {
			get { return _evolLevel.Value; }
			set {
				if (_evolLevel.Value != value) {
					_evolLevel = new SecureInt32(value);
				}
				OnNotifyChange("EvolLevel");
			}
		}

		[UpdateProperty("Power")]
		public float FuseLevel {
			get { return _fuseLevel.Value; }
			set {
				if (_fuseLevel.Value != value) {
					_fuseLevel = new SecureFloat(value);
				}
				// Notifies under "Power", not "FuseLevel", which is why the handler below checks
				// for "Power".
				OnNotifyChange("Power");
			}
		}

		[UpdateProperty]
		public float EvolBonus {
			get { return _evolBonus; }
			set {
				if (_evolBonus != value) {
					_evolBonus = value;
				}
				OnNotifyChange("EvolBonus");
			}
		}

		[UpdateProperty]
		public long Date {
			get { return _date; }
			set {
				if (_date != value) {
					_date = value;
				}
				OnNotifyChange("Date");
			}
		}

		[UpdateProperty]
		public int Status {
			get { return _status; }
			set {
				if (_status != value) {
					_status = value;
				}
				OnNotifyChange("Status");
			}
		}

		public CardParams Params {
			get {
				// Rebuilt when cleared by the handler or when ParamsVersion has moved on since the
				// last build.
				if (_params == null || _currentParamsVersion != ParamsVersion) {
					_params = new CardParams(this);
					_currentParamsVersion = ParamsVersion;
				}
				return _params;
			}
		}

		private static void Card_PropertiesChanged(object sender, PropertiesChangedEventArgs e) {
			// Clearing the cache makes the next Params read rebuild it from the new levels.
			if (e.ContainsAny("EvolLevel", "Power")) {
				((Card)sender)._params = null;
			}
		}

		/// <summary>
		/// Эффективный коэффициент.
		/// </summary>
		public float EffectiveCoef {
			// Example: increasePercent 20, FuseLevelInt 3, fuseIncreasePercent 10, EvolBonus 5
			// gives 1.2 * 1.2 * 1.05 = 1.512; a FuseLevelInt of 1 or less leaves the middle factor
			// at 1.
			get {
				return (1 + Params.EvolutionSetting.increasePercent * 0.01f)
					* (1 + (Math.Max(Params.FuseLevelInt - 1, 0) * (Params.ForgeParams.fuseIncreasePercent * 0.01f)))
					* (1 + EvolBonus * 0.01f);
			}
		}

		public static Card Create(Cards key) {
			var resource = ResourceManager.Instance.CardResources[key];
			// Rarity-bearing towers start at evolution level 1; every other card keeps EvolLevel
			// at its default.
			if (resource.CardSL.category == CardCategories.Tower && resource.CardSL.rarity != CardRarity.None)
				return new Card {Key = key, EvolLevel = 1};
			return new Card {Key = key};
		}

		public object Clone() {
			// Id is not copied, so the clone keeps the empty default Id, and its Params is built
			// anew when first read.
			return new Card {
					Key = this.Key,
					EvolLevel = this.EvolLevel,
					EvolBonus = this.EvolBonus,
					FuseLevel = this.FuseLevel,
					Status = this.Status,
					Date = this.Date
			};
		}

		public override string ToString() {
			return string.Format("[Card: Id={0}, Key={1}, EvolLevel={2}, FuseLevel={3}, EvolBonus={4}, Status={5}]", Id, Key, EvolLevel, FuseLevel, EvolBonus, Status);
		}

		public int CompareTo(Card other) {
			// The difference is scaled by 100 and truncated, so coefficients closer than 0.01
			// compare as equal, e.g. 1.512 vs 1.505 gives 0.
			return (int)((EffectiveCoef - other.EffectiveCoef) * 100);
		}
	}
}
