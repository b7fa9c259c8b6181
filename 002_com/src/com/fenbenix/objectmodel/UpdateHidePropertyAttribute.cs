/*
 * Declares, on a class, an extra named entry and its type for Updater's dynamic-property handling;
 * several may be applied, and the type defaults to string.
 */
using System;

namespace com.fenbenix.objectmodel
{
	[AttributeUsage(AttributeTargets.Class, Inherited=true, AllowMultiple=true)]
	public class UpdateHidePropertyAttribute : Attribute
	{
		public UpdateHidePropertyAttribute(string propertyName, Type type)
		{
			PropertyName = propertyName;
			PropertyType = type;
		}

		public UpdateHidePropertyAttribute(string propertyName)
		{
			PropertyName = propertyName;
			PropertyType = typeof(string);
		}

		public string PropertyName { get; private set; }

		public Type PropertyType { get; private set; }
	}
}
