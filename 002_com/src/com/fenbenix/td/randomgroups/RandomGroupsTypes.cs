using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.randomgroups
{
	/// <summary>
	/// Тип элемента RandomGroups
	/// </summary>
	[Serializable]
	public enum RandomGroupsTypes
	{
		/// <summary>
		/// Карта
		/// </summary>
		[XmlEnum("card")]
		card,
		/// <summary>
		/// Группа
		/// </summary>
		[XmlEnum("rg")]
		rg
	}
}
