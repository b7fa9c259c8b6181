using System;

namespace com.fenbenix.td.utils
{
	/// <summary>
	/// Bit operations on flag enums (EnemyBitFlags, DamageTypeBitFlags, AbilityTypes). Each method
	/// returns the new value instead of changing its argument, and each can also be called as an
	/// extension method on the enum value.
	/// </summary>
	public static class FlagsHelper
	{
		/// <summary>
		/// True when any bit of flag is also set in flags: a shooter's mask holds an enemy whose
		/// flags share a bit with it. A flag of 0 is never set.
		/// </summary>
		public static bool IsSet<T>(this T flags, T flag) where T : struct, Enum
		{
			return (ToLong(flags) & ToLong(flag)) != 0;
		}

		public static T Set<T>(this T flags, T flag) where T : struct, Enum
		{
			return FromLong<T>(ToLong(flags) | ToLong(flag));
		}

		public static T Unset<T>(this T flags, T flag) where T : struct, Enum
		{
			return FromLong<T>(ToLong(flags) & ~ToLong(flag));
		}

		/// <summary>
		/// Returns the value with no bit set, whatever flags held.
		/// </summary>
		public static T Clear<T>(this T flags) where T : struct, Enum
		{
			return FromLong<T>(0L);
		}

		private static long ToLong<T>(T value) where T : struct, Enum
		{
			return Convert.ToInt64(value);
		}

		private static T FromLong<T>(long value) where T : struct, Enum
		{
			return (T)Enum.ToObject(typeof(T), value);
		}
	}
}
