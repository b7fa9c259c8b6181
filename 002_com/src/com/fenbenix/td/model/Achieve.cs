/*
 * Holds one achievement's key, progress, completion flag and last-modified value as an observable
 * model object. Each setter reports a change even when the value is the same. A PropertiesChanged
 * handler drops the cached AchieveParams so the next Params read builds it again from current
 * values.
 */
using System;
using com.fenbenix.objectmodel;

namespace com.fenbenix.td.model
{
	[Serializable]
	public class Achieve : DynamicObservableObject< Achieve >
	{
		public Achieve()
		{
			PropertiesChanged += Achieve_PropertiesChanged;
		}

		private string _key = String.Empty;

		[ com.fenbenix.objectmodel.UpdateProperty ]
		public string Key
		{
			get { return _key; }
			set
			{
				if (_key != value)
				{
					_key = value;
				}

				// Runs outside the inequality check, so assigning an equal value still raises a
				// change notification.
				OnNotifyChange("Key");
			}
		}

		private int _progress;

		[ com.fenbenix.objectmodel.UpdateProperty ]
		public int Progress
		{
			get { return _progress; }
			set
			{
				if (_progress != value)
				{
					_progress = value;
				}

				OnNotifyChange("Progress");
			}
		}

		private bool _completed;

		[ com.fenbenix.objectmodel.UpdateProperty ]
		public bool Completed
		{
			get { return _completed; }
			set
			{
				if (_completed != value)
				{
					_completed = value;
				}

				OnNotifyChange("Completed");
			}
		}

		private long _lastModify = 0;

		[ com.fenbenix.objectmodel.UpdateProperty ]
		public long LastModify
		{
			get { return _lastModify; }
			set
			{
				if (_lastModify != value)
				{
					_lastModify = value;
				}

				OnNotifyChange("LastModify");
			}
		}

		private AchieveParams _params;
		/// <summary>
		/// Built lazily on first read and cached until the next property change clears it.
		/// </summary>
		public AchieveParams Params
		{
			get
			{
				if (_params == null)
				{
					_params = new AchieveParams(this);
				}

				return _params;
			}
		}

		/// <summary>
		/// Static, and it gets the instance from sender. A null sender or one that is not an
		/// Achieve would throw here.
		/// </summary>
		private static void Achieve_PropertiesChanged(object sender, PropertiesChangedEventArgs e)
		{
			(sender as Achieve)._params = null;
		}

		public override string ToString()
		{
			return string.Format("[Achieve: Key={0}, Progress={1}, Completed={2}]",
				Key,
				Progress,
				Completed);
		}

	}
}
