using UnityEngine;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Типы тайлов
	/// </summary>
	public enum TileTypes
	{
		/// <summary>
		/// Explicit values keep tile integers stable in map data; add new types before MAX with the
		/// next number.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// по терренам нельзя ходить тут можно строить
		/// </summary>
		Terrain = 1,
		/// <summary>
		/// неизменяемый тайл на котором строится башня
		/// </summary>
		Build = 2,
		/// <summary>
		/// по этим блокам можно прогуливатся
		/// </summary>
		Path = 3,
		/// <summary>
		/// Старт пути врагов
		/// </summary>
		Start = 4,
		/// <summary>
		/// Финиш пути врагов
		/// </summary>
		Finish = 5,
		/// <summary>
		/// тайл можно одновременно сделать пути и строить башню
		/// </summary>
		Build_Pathable = 6,
		/// <summary>
		/// Финиш с примом
		/// </summary>
		Prime = 7,
		/// <summary>
		/// Как Build Pathable но тайл не будет подниматься при добавлении башни
		/// </summary>
		Build_Pathable_Static = 8,
		/// <summary>
		/// тайл является точкой переспавна тотемов
		/// </summary>
		Random_Totem = 9,
		/// <summary>
		/// тайл является точкой равномерного переспавна рунов вместе с проходимыми тайлами
		/// регулируется шансом ToRandomChance
		/// </summary>
		Random_Rune = 10,
		/// <summary>
		/// Тайл есть и на нем стоит препятствие для старта создания сейчас не юзается 
		/// assert (но можно юзать когда рандомно в процессе игры генерится препятствие)
		/// </summary>
		Obstacle = 11,
		/// <summary>
		/// Как и Random_Rune но при этом блокируеттся ход тайловым навигатором
		/// вотже самое но с блокирующим проходимость тайлом
		/// </summary>
		Random_Rune_Pathable = 12,
		/// <summary>
		/// Как и Random_Totem но на нем можно строить башню
		/// </summary>
		Random_Totem_Build = 13,
		/// <summary>
		/// Как и Random_Totem но на нем можно строить препятствие
		/// </summary>
		Random_Totem_Obstacle = 14,
		/// <summary>
		/// MAX follows 14, so it equals 15 and counts the tile types.
		/// </summary>
		MAX
	}
}
