using System;

namespace com.fenbenix.td.level
{
	/// <summary>
	/// Битмаска шаблонов первоначальных мап
	/// </summary>
	[System.FlagsAttribute()]
	public enum MapPatterns
	{
		/// <summary>
		/// Место для спавна тотема равномерного распределения жизни (первый враг)
		/// </summary>
		Health1 = 1,
		/// <summary>
		/// Место для спавна тотема равномерного распределения жизни (второй враг)
		/// </summary>
		Health2 = 2,
		/// <summary>
		/// Место для спавна тотема равномерного распределения жизни (оба врага)
		/// </summary>
		Health = Health1 | Health2,
		/// <summary>
		/// Место для спавна тотема распределения прайма (первый враг)
		/// </summary>
		Prime1 = 4,
		/// <summary>
		/// Место для спавна тотема распределения прайма (второй враг)
		/// </summary>
		Prime2 = 8,
		/// <summary>
		/// Место для спавна тотема распределения прайма (оба врага)
		/// </summary>
		Prime = Prime1 | Prime2
	}
}
