using UnityEngine;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Диалоговые триггеры
	/// </summary>
	[System.Serializable]
	public enum DialogTriggerTypes
	{
		/// <summary>
		/// Таймер
		/// </summary>
		Timer,
		/// <summary>
		/// Убили волну врагов
		/// </summary>
		Wave_killed,
		/// <summary>
		/// Заспавнили волну врагов
		/// </summary>
		Wave_spawned,
		/// <summary>
		/// Кликнули на волну врагов
		/// </summary>
		Wave_clicked,
		/// <summary>
		/// Продали башню
		/// </summary>
		Tower_sell,
		/// <summary>
		/// Бомба взорвалась
		/// </summary>
		Apply_magic,
		/// <summary>
		/// Чарка применена
		/// </summary>
		Apply_enchant,
		/// <summary>
		/// Улучшение башни
		/// </summary>
		Tower_upgrade,
		/// <summary>
		/// Заспамнили стадию постройки позиции
		/// </summary>
		Stage_spawned,
		/// <summary>
		/// Выбор варианта модификации башни
		/// </summary>
		Tower_alter,
		/// <summary>
		/// Построена новая башня, вызывается пока нет анимации.
		/// </summary>
		Tower_built,

		/// <summary>
		/// MAX sits after the last trigger and counts the entries, so new triggers must go above
		/// it.
		/// </summary>
		MAX
	}
}
