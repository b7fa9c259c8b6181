/*
 * Builds the JSON text of a profile by hand. Serialize walks the profile's top-level properties,
 * skipping Friends and nulls. AppendObject picks the output form from the runtime type, and it
 * recurses through AppendDynamic for objects with dynamic properties and AppendEnumerable for
 * collections. Strings and unrecognised types are written quoted and escaped, numbers in invariant
 * culture, and bools in lowercase.
 */
using com.fenbenix.objectmodel;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace com.fenbenix.td.logic
{
	public static class ProfileJsonSerializer
	{
		public static string Serialize(Profile profile)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("{");
            bool first = true;

			foreach (KeyValuePair<string, object> property in profile.GetProperties())
			{
                if(property.Key == "Friends")
                    continue;
                
                if (property.Value == null)
                    continue;

				// A comma is written before every element except the first, so there is no
				// trailing comma.
				if (!first) sb.Append(",");
				AppendObject(property.Key, property.Value, sb);
				first = false;
			}

			sb.Append("}");

			return sb.ToString();
		}

		public static void AppendObject(string key, object value, StringBuilder sb)
		{
			if (value == null)
			{
				AppendProperty(key, "null", false, sb);
			}
			else if (value is LevelStatistic)
			{
				// LevelStatistic values are written without their LevelSL property.
				AppendDynamic(key, value as IDynamicProperties, sb, "LevelSL");
			}
			else if (value is IDynamicProperties)
			{
				AppendDynamic(key, value as IDynamicProperties, sb);
			}
			else if (value is IValueEnumerable)
			{
				//Если имеется враппер для AtomicList, AtomicDictionary, то вывод этоих объектов целиком
				AppendEnumerable(key, (value as IValueEnumerable).GetValueEnumerable(), sb);
			}
            else if (value is string)
			{
				AppendProperty(key, value as string, true, sb);
			}
			else if (value is IEnumerable)
			{
				AppendEnumerable(key, value as IEnumerable, sb);
			}
			else if (value is SecureInt32)
			{
				// Secure numeric wrappers are written as plain unquoted numbers taken from Value.
				AppendProperty(key, ((SecureInt32)value).Value.ToString(CultureInfo.InvariantCulture), false, sb);
			}
			else if (value is SecureFloat)
			{
				AppendProperty(key, ((SecureFloat)value).Value.ToString(CultureInfo.InvariantCulture), false, sb);
			}
            else if (value is int || value is Int64 || value is float || value is double)
            {
                // Invariant culture keeps the decimal separator a dot whatever the locale, so 1.5f
                // is written as 1.5.
                AppendProperty(key, Convert.ToString(value, CultureInfo.InvariantCulture), false, sb);
            }
            else if (value is bool)
			{
				// Lowercasing turns True and False into the JSON literals true and false.
				AppendProperty(key, value.ToString().ToLower(), false, sb);
			}
			else
			{
				// Any other type, such as an enum, is written as its quoted ToString text.
				AppendProperty(key, value.ToString(), true, sb);
			}
		}

		public static void AppendProperty(string key, string value, bool isString, StringBuilder sb)
		{
			// A null or empty key omits the key prefix, which is how array elements are written.
			if (!string.IsNullOrEmpty(key))
			{
				sb.Append("\"");
				sb.Append(key);
				sb.Append("\":");
			}

			if (isString)
			{
				sb.Append("\"");
			}

			sb.Append(isString ? EscapeJsonString(value) : value);

			if (isString)
			{
				sb.Append("\"");
			}
		}

        public static void AppendDynamic(string key, IDynamicProperties value, StringBuilder sb, params string[] ignores)
		{
			if (!string.IsNullOrEmpty(key))
			{
				sb.Append("\"");
				sb.Append(key);
				sb.Append("\":");
			}

			sb.Append("{");

			bool first = true;
			foreach (KeyValuePair<string, object> property in value.GetProperties())
			{

                // A property is written when there is no ignore list or when its name is not in
                // the list.
                if( ignores == null || ignores.Length == 0 || !ignores.Contains(property.Key) ){
                    if (!first) sb.Append(",");
                    AppendObject(property.Key, property.Value, sb);
                    first = false;
                }
			}

			sb.Append("}");
		}

		public static void AppendEnumerable(string key, IEnumerable value, StringBuilder sb)
		{
			if (!string.IsNullOrEmpty(key))
			{
				sb.Append("\"");
				sb.Append(key);
				sb.Append("\":");
			}

			sb.Append("[");

			bool first = true;
			foreach (object element in value)
			{
				if (!first) sb.Append(",");
				// Elements are written with a null key, so they appear as bare values.
				AppendObject(null, element, sb);
				first = false;
			}

			sb.Append("]");
		}

		private static string EscapeJsonString(string s)
		{
			if (s == null) return s;
			StringBuilder b = new StringBuilder(s.Length);
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': b.Append("\\\""); break;
					case '\\': b.Append("\\\\"); break;
					case '\n': b.Append("\\n"); break;
					case '\r': b.Append("\\r"); break;
					case '\t': b.Append("\\t"); break;
					default:
						if (c < ' ') b.Append("\\u").Append(((int)c).ToString("x4"));
						else b.Append(c);
						break;
				}
			}
			return b.ToString();
		}

	}
}
