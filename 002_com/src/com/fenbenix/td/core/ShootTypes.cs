using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Тип выстрела
	/// </summary>
	[Serializable]
	public enum ShootTypes
	{
		/// <summary>
		/// Стрелять по дистанции
		/// </summary>
		[XmlEnum("ByDistance")]
		ByDistance,
		/// <summary>
		/// Стрелять по муз-у p_Prior*_Distance_/_Dist_Kof_+_Prior*_Damage_*_Dama_Kof_+_Prior*_is_target_*_Class_Kof_
		/// </summary>
		[XmlEnum("ByAbility")]
		ByAbility
	}
}
