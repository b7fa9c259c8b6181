/*
 * Kinds of objects placed on the map, read from XML by the exact member names Rune, Totem and
 * BuiltTower.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Типы объектов карты
	/// </summary>
	[System.Serializable]
	public enum MapObjectTypes
	{
		[XmlEnum("Rune")]
		Rune,
		[XmlEnum("Totem")]
		Totem,

		[XmlEnum("BuiltTower")]
		BuiltTower
	}
}
