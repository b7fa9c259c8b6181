using UnityEngine;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Типы подсказок
	/// </summary>
	[System.Serializable]
	public enum HintTypes
	{
		/// <summary>
		/// Подсказок нет
		/// </summary>
		None,
		/// <summary>
		/// Подсказки для камеры
		/// </summary>
		Camera,
		/// <summary>
		/// Подсказки для карты
		/// </summary>
		Map,
		/// <summary>
		/// Подсказки для ГУЯ
		/// </summary>
		GUI,

		/// <summary>
		/// MAX counts the hint types and must stay last.
		/// </summary>
		MAX
	}
}
