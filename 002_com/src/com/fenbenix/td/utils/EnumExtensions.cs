using System;
using System.Reflection;

namespace com.fenbenix.td.utils
{
	public static class EnumExtensions
	{
		/// <summary>
		/// Reads an attribute put on the enum member itself, for example the TransactionInfoAttribute
		/// of a ServerActionTypes member. Null when the member has none or the value names no member.
		/// </summary>
		public static T GetAttributeOrNull<T>(this Enum value) where T : Attribute
		{
			FieldInfo field = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
			if (field == null)
			{
				return null;
			}
			return Attribute.GetCustomAttribute(field, typeof(T), false) as T;
		}
	}
}
