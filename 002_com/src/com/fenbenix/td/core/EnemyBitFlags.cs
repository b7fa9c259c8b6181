/*
 * Bit flags for kinds of enemies, joined with | and read from XML by member name.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// БИТМАСКА флагов Типов противников
	/// </summary>
	[System.Serializable]
	[System.FlagsAttribute()]
	public enum EnemyBitFlags : long
	{
		[XmlEnum("None")]
		None = 0,
		[XmlEnum("Ground")]
		Ground = 1,
		[XmlEnum("Air")]
		Air = 2,
		[XmlEnum("Invisible")]
		Invisible = 4,
		[XmlEnum("Antistealth")]
		Antistealth = 8,
		[XmlEnum("Portal")]
		Portal = 16,
		/// <summary>
		/// All is Ground | Air, value 3, so it leaves out Invisible, Antistealth and Portal.
		/// </summary>
		[XmlEnum("All")]
		All = Ground | Air
	}
}
