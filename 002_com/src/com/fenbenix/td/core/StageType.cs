using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Типы стадии
	/// </summary>
	[Serializable]
	public enum StageType
	{
		/// <summary>
		/// Стадия строительства
		/// </summary>
		[XmlEnum("build")]
		Build = 0,
		/// <summary>
		/// Стадия боя
		/// </summary>
		[XmlEnum("battle")]
		Battle = 1,

	}
}
