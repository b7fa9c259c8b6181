using UnityEngine;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Типы ресурсов для загрузки
	/// </summary>
	[System.Serializable]
	public enum ResourceTypes
	{
		/// <summary>
		/// Unknown is first, so it is the default value of an unset field.
		/// </summary>
		Unknown,
		/// <summary>
		/// Для загрузки GlobalPreferences 
		/// </summary>
		GlobalPreferences,
		/// <summary>
		/// Для загрузки игровых сущностей
		/// </summary>
		GameEntity,
		/// <summary>
		/// Для загрузки XML ресурсов
		/// </summary>
		XML,
		/// <summary>
		/// Для загрузки текстур
		/// </summary>
		Texture,
		/// <summary>
		/// Для загрузки материалов
		/// </summary>
		Material,
		/// <summary>
		/// XML Таланты
		/// </summary>
		Talents,
		/// <summary>
		/// XML Уровни
		/// </summary>
		Levels,
		/// <summary>
		/// XML Карты
		/// </summary>
		Cards,
		/// <summary>
		/// XML Подсказки
		/// </summary>
		Hints,
		/// <summary>
		/// XML Достижения
		/// </summary>
		Achieves,
		/// <summary>
		/// XML Случайные уровни
		/// </summary>
		Random,
		/// <summary>
		/// XML Случайные группы уровней
		/// </summary>
		RandomGroups,
		/// <summary>
		/// XML RandomGame level templates
		/// </summary>
		RandomLevels,
		/// <summary>
		/// XML Туториал
		/// </summary>
		Tutorial,
		/// <summary>
		/// ScriptableObject истории для энциклопедии
		/// </summary>
		EncyclopediaStorySL,
		/// <summary>
		/// XML Благодарности
		/// </summary>
		Credits,
		/// <summary>
		/// Файлы локализации
		/// </summary>
		Localization,
		/// <summary>
		/// Магазин лута
		/// </summary>
		Shop,
		/// <summary>
		/// Сортировка магазина лута
		/// </summary>
		ShopSortSL,
		/// <summary>
		/// XML Быстрый профиль
		/// </summary>
		DefaultProfile,

		/// <summary>
		/// MAX counts the resource types and must stay last, after DamageTypes.
		/// </summary>
		DamageTypes,
		MAX
	}
}
