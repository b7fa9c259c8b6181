/*
 * Carries the names of changed properties and answers whether given names are among them, using
 * exact, case-sensitive matching.
 */
using System;
using System.Linq;

namespace com.fenbenix.objectmodel
{
	public class PropertiesChangedEventArgs : EventArgs
	{
		private string[] _propertyNames;

		public PropertiesChangedEventArgs(params string[] propertyNames)
		{
			_propertyNames = propertyNames;
		}

		public bool Contains(string propertyName)
		{
			return (_propertyNames != null) && (_propertyNames.Length > 0) && _propertyNames.Contains(propertyName);
		}

		/// <summary>
		/// An empty or null query counts as a match. Example: with names A and B, ContainsAny(C, B)
		/// is true.
		/// </summary>
		public bool ContainsAny(params string[] propertyNames)
		{
			if ((propertyNames == null) || (propertyNames.Length == 0))
				return true;

			if (propertyNames.Length == 1)
				return (Contains(propertyNames[0]));

			if ((_propertyNames == null) || (_propertyNames.Length == 0))
				return false;

			return _propertyNames.Any(p => propertyNames.Contains(p));
		}
	}
}
