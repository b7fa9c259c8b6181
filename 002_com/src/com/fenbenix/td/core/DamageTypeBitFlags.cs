/*
 * Bit flags for damage resistances and weaknesses, stored in a long and read from XML by the names
 * given in XmlEnum. Each member is its own power of two, so several can be joined with | and
 * tested with &.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// БИТМАСКА Типов повреждения
	/// </summary>
	[System.Serializable]
	[System.FlagsAttribute()]
	public enum DamageTypeBitFlags : long
	{
		/// <summary>
		/// None is the value 1, not 0, so it is a real bit: a mask of 0 matches no member, and None
		/// can be set together with other flags.
		/// </summary>
		[XmlEnum("None")]
		None = 1,
		[XmlEnum("Air_Resist")]
		Air_Resist = 2,
		[XmlEnum("Air_Weak")]
		Air_Weak = 4,
		[XmlEnum("Ground_Resist")]
		Ground_Resist = 8,
		[XmlEnum("Ground_Weak")]
		Ground_Weak = 16,
		[XmlEnum("Magical_Resist")]
		Magical_Resist = 32,
		[XmlEnum("Magical_Weak")]
		Magical_Weak = 64,
		[XmlEnum("Poison_Resist")]
		Poison_Resist = 128,
		[XmlEnum("Poison_Weak")]
		Poison_Weak = 256,
		[XmlEnum("Boss_Resist")]
		Boss_Resist = 512,
		[XmlEnum("Boss_Weak")]
		Boss_Weak = 1024,
		[XmlEnum("Mech_Resist")]
		Mech_Resist = 2048,
		[XmlEnum("Mech_Weak")]
		Mech_Weak = 4096,
		[XmlEnum("Special_Resist")]
		Special_Resist = 8192,
		[XmlEnum("Special_Weak")]
		Special_Weak = 16384,
		[XmlEnum("Fast_Resist")]
		Fast_Resist = 32768,
		[XmlEnum("Fast_Weak")]
		Fast_Weak = 65536,
		[XmlEnum("Armored_Resist")]
		Armored_Resist = 131072,
		[XmlEnum("Armored_Weak")]
		Armored_Weak = 262144,
		[XmlEnum("Totem_Weak")]
		Totem_Weak = 524288,
		[XmlEnum("Totem_Resist")]
		Totem_Resist = 1048576


	}
}
