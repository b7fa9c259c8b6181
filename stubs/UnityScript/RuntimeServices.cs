// Stand-in for Boo.Lang.Runtime.RuntimeServices (Boo's runtime, used by UnityScript-converted code): value coercion.
using System;
using System.Linq;
using System.Reflection;

namespace Boo.Lang.Runtime
{
	public static class RuntimeServices
	{
		/// Converts a value to the type as Boo's duck typing does: as it is when it already fits,
		/// else through an implicit (or explicit) conversion operator of either type, else through
		/// IConvertible; throws InvalidCastException when none applies.
		public static object Coerce(object value, Type toType)
		{
			if (value == null || toType.IsInstanceOfType(value) || toType == typeof(object)) return value;
			Type from = value.GetType();
			foreach (string op in new[] { "op_Implicit", "op_Explicit" })
			{
				MethodInfo m = from.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(toType.GetMethods(BindingFlags.Public | BindingFlags.Static))
					.FirstOrDefault(x => x.Name == op && x.ReturnType == toType && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsAssignableFrom(from));
				if (m != null) return m.Invoke(null, new[] { value });
			}
			if (toType.IsEnum && (value is string || value.GetType().IsPrimitive))
				return value is string s ? Enum.Parse(toType, s) : Enum.ToObject(toType, value);
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(toType))
				return Convert.ChangeType(value, toType, System.Globalization.CultureInfo.InvariantCulture);
			throw new InvalidCastException("Cannot convert '" + from.FullName + "' to '" + toType.FullName + "'.");
		}
	}
}
