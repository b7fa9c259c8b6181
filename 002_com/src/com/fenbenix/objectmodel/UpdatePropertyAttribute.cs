/*
 * Marks a property for Updater with an optional node name and parse type; an empty name or null
 * type falls back to the property's own.
 */
using System;

namespace com.fenbenix.objectmodel
{
	[AttributeUsage(AttributeTargets.Property, Inherited=true)]
	public class UpdatePropertyAttribute : Attribute
	{
		public UpdatePropertyAttribute(string propertyName)
		{
			PropertyName = propertyName;
			PropertyType = null;
		}

		public UpdatePropertyAttribute()
		{
			PropertyName = string.Empty;
			PropertyType = null;
		}

		public string PropertyName { get; private set; }

		public Type PropertyType { get; set; }
	}
}
