using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Тип значения модификатора
	/// </summary>
	[Serializable]
	public enum ModifierValueTypes
	{
		/// <summary>
		/// Значение в процентах
		/// </summary>
		[XmlEnum("isPercent")]
		isPercent,
		/// <summary>
		/// Значение вещественное
		/// </summary>
		[XmlEnum("isRealValue")]
		isRealValue,
		/// <summary>
		/// isBitFlag marks a value used as a flag mask rather than a number or a percent.
		/// </summary>
		[XmlEnum("isBitFlag")]
		isBitFlag
	}
}
