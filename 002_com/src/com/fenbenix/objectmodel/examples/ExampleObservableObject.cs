/*
 * Keeps Level and Status in backing fields. A setter calls OnNotifyChange with its constant name
 * only when the new value differs, so assigning the same value raises no event.
 */
namespace com.fenbenix.objectmodel.examples
{
	/// <summary>
	/// Example of <see cref="ObservableObject"/> usage.
	/// </summary>
	public class ExampleObservableObject : ObservableObject
	{
		public const string LEVEL = "Level";
		public const string STATUS = "Status";

		private int _level;
		private int _status;

		public ExampleObservableObject()
		{
		}

		private int Level
		{
			get { return _level; }
			set
			{
				if ( _level != value )
				{
					_level = value;
					OnNotifyChange(LEVEL);
				}
			}
		}

		private int Status
		{
			get { return _status; }
			set
			{
				if ( _status != value )
				{
					_status = value;
					OnNotifyChange(STATUS);
				}
			}
		}
	}
}
