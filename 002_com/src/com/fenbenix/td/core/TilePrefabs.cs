using UnityEngine;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Типы префабов для тайлов
	/// </summary>
	public enum TilePrefabs
	{
		/// <summary>
		/// Стандартный тайл
		/// </summary>
		Standard,
		/// <summary>
		/// Тайл размером 2х2
		/// </summary>
		Large,
		/// <summary>
		/// Тайл размером 0.5х0.5
		/// </summary>
		Small
	}
}
