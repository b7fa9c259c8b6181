/*
 * Stores Level and Name in the dynamic property dictionary under the constant keys. The first read
 * of an unset property stores its default there, for example 0 for Level.
 */
namespace com.fenbenix.objectmodel.examples
{
	/// <summary>
	/// Example of <see cref="DynamicObservableObject"/> class usage.
	/// </summary>
	public class ExampleDynamicObservableObject : DynamicObservableObject
	{
		public const string LEVEL = "Level";
		public const string NAME = "Name";

		public ExampleDynamicObservableObject()
		{
		}

		private int Level
		{
			get { return Get(LEVEL, 0); }
			set { Set(LEVEL, value); }
		}

		private string Name
		{
			get { return Get(NAME, string.Empty); }
			set { Set(NAME, value); }
		}
	}
}
