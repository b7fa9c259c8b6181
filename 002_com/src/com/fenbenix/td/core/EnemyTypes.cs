/*
 * Enemy kinds read from XML by their exact member names. Values run implicitly from 0, so
 * d_base_creep is 0 and MAX, which follows the 26 kinds, is 26.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Типы противников
	/// </summary>
	[Serializable]
	public enum EnemyTypes
	{
		/// <summary>
		/// Each XmlEnum string is the same as its member name, so the XML text must match the name
		/// exactly, case included.
		/// </summary>
		[XmlEnum("d_base_creep")]
		d_base_creep,

		[XmlEnum("d_base2_creep")]
		d_base2_creep,

		[XmlEnum("d_fast_creep")]
		d_fast_creep,

		[XmlEnum("n_fly_creep")]
		n_fly_creep,

		[XmlEnum("d_boss_creep")]
		d_boss_creep,

		[XmlEnum("n_small_creep")]
		n_small_creep,

		[XmlEnum("n_carrier_creep")]
		n_carrier_creep,

		[XmlEnum("n_small2_creep")]
		n_small2_creep,

		[XmlEnum("n_small_creep_mod1")]
		n_small_creep_mod1,

		[XmlEnum("n_base_creep")]
		n_base_creep,

		[XmlEnum("n_base_creep_mod1")]
		n_base_creep_mod1,

		[XmlEnum("n_fly_creep_mod1")]
		n_fly_creep_mod1,

		[XmlEnum("n_large_creep")]
		n_large_creep,

		[XmlEnum("n_large_creep_mod1")]
		n_large_creep_mod1,

		[XmlEnum("n_small2_creep_mod1")]
		n_small2_creep_mod1,

		[XmlEnum("n_carrier_creep_mod1")]
		n_carrier_creep_mod1,

		[XmlEnum("n_swarm_fly_creep")]
		n_swarm_fly_creep,

		[XmlEnum("n_swarm_fly_creep_mod1")]
		n_swarm_fly_creep_mod1,

		[XmlEnum("n_boss_creep")]
		n_boss_creep,

		[XmlEnum("n_mage_creep")]
		n_mage_creep,

		[XmlEnum("n_totem")]
		n_totem,

		[XmlEnum("n_boss2_creep")]
		n_boss2_creep,

		[XmlEnum("n_boss3_creep")]
		n_boss3_creep,

		[XmlEnum("n_heal_totem")]
		n_heal_totem,

		[XmlEnum("n_accelerate_totem")]
		n_accelerate_totem,

		/// <summary>
		/// Adding a kind just before MAX keeps MAX equal to the count. Inserting one higher up
		/// shifts the integer value of every later member, which changes anything that stored the
		/// number.
		/// </summary>
		[XmlEnum("n_buff_totem")]
		n_buff_totem,
		/// <summary>
		/// Предел размера перечисления
		/// </summary>
		MAX
	}
}
