using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Тип применения модификатора
	/// </summary>
	[Serializable]
	public enum ModifierApplyTypes
	{
		/// <summary>
		/// Аддитивный(суммирование)
		/// </summary>
		[XmlEnum("Additive")]
		Additive,

		/// <summary>
		/// Мультипликативный(умножение)
		/// </summary>
		[XmlEnum("Multiplicative")]
		Multiplicative,

		/// <summary>
		/// Replacive is the third way to apply a value, alongside adding and multiplying.
		/// </summary>
		[XmlEnum("Replacive")]
		Replacive
	}
}
