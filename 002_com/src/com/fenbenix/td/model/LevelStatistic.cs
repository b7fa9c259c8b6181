using System;
using com.fenbenix.objectmodel;
using com.fenbenix.td.core;
using com.fenbenix.td.level;


namespace com.fenbenix.td.model {
	public class LevelStatistic : DynamicObservableObject<LevelStatistic> {
		/// <summary>
		/// Values of Status. Locked (0) levels are hidden and not saved; a level opened for play is
		/// New until the level select panel is entered, then Seen; a Seen level with a win becomes
		/// Cleared on the next entry. LevelStatuses, LevelStatus and LevelState name the same values.
		/// </summary>
		public static class Statuses {
			public const int Locked = 0;
			public const int New = 1;
			public const int Seen = 2;
			public const int Cleared = 3;
		}

		/// <summary>
		/// Status a freshly generated grind level gets: it is shown as new.
		/// </summary>
		public const int LEVEL_STATUS_COMPLETE = Statuses.New;

		/// <summary>
		/// Statuses of a generated grind level as its map point sees them.
		/// </summary>
		public enum CompletedStatus : byte {
			NEW = Statuses.New,
			BROWSED = Statuses.Seen
		}

		private string _levelKey = String.Empty;
		private GameModes _mode;
		/// <summary>
		/// Secure values are replaced whole, and never changed in place.
		/// </summary>
		private SecureInt32 _score = SecureInt32.Zero;
		private SecureInt32 _wins = SecureInt32.Zero;
		private SecureInt32 _loses = SecureInt32.Zero;
		private SecureInt32 _gamesCount = SecureInt32.Zero;
		private SecureInt32 _stars = SecureInt32.Zero;
		private int _status;

		private LevelSL _levelSL;

		[UpdateProperty]
		public string LevelKey {
			get { return _levelKey; }
			set {
				if (_levelKey != value) {
					_levelKey = value;
				}
				OnNotifyChange("LevelKey");
			}
		}

		[UpdateProperty]
		public GameModes Mode {
			get { return _mode; }
			set {
				if (_mode != value) {
					_mode = value;
				}
				OnNotifyChange("Mode");
			}
		}

		[UpdateProperty]
		public int Score {
			get { return _score.Value; }
			set {
				if (_score.Value != value) {
					_score = new SecureInt32(value);
				}
				OnNotifyChange("Score");
			}
		}

		[UpdateProperty]
		public int Wins {
			get { return _wins.Value; }
			set {
				if (_wins.Value != value) {
					_wins = new SecureInt32(value);
				}
				OnNotifyChange("Wins");
			}
		}

		[UpdateProperty]
		public int Loses {
			get { return _loses.Value; }
			set {
				if (_loses.Value != value) {
					_loses = new SecureInt32(value);
				}
				OnNotifyChange("Loses");
			}
		}

		[UpdateProperty]
		public int GamesCount {
			get { return _gamesCount.Value; }
			set {
				if (_gamesCount.Value != value) {
					_gamesCount = new SecureInt32(value);
				}
				OnNotifyChange("GamesCount");
			}
		}

		[UpdateProperty]
		public int Stars {
			get { return _stars.Value; }
			set {
				if (_stars.Value != value) {
					_stars = new SecureInt32(value);
				}
				OnNotifyChange("Stars");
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

		[UpdateProperty]
		public LevelSL LevelSL {
			get {
				// Loaded only when a key is set and the mode is not random. A null result is
				// looked up again on every read. In random modes, only a value assigned through
				// the setter is returned.
				if (_levelSL == null && !string.IsNullOrEmpty(LevelKey) && !GameModesExpansions.IsRandom(Mode))
				{
					_levelSL = ResourceManager.Instance.Levels.GetLevelWithKey(LevelKey, Mode);
				}
				return _levelSL;
			}
			set {
				// Unlike the other setters, this one notifies only on an actual change.
				if (_levelSL != value)
				{
					_levelSL = value;
					OnNotifyChange("LevelSL");
				}
			}
		}

		public override string ToString() {
			return string.Format("[LevelStatistic: LevelKey={0}, Mode={1}, Score={2}, Wins={3}, Losses={4}, GamesCount={5}, Stars={6}, Status={7}]", LevelKey, Mode, Score, Wins, Loses, GamesCount, Stars, Status);
		}
	}
}
