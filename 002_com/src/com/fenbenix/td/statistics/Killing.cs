/*
 * Holds a target name, a kill count and a damage amount, each serialized under the same name as a
 * JSON member and as an XML attribute. Clone copies all three values into a new instance.
 */
namespace com.fenbenix.td.statistics
{
	using System;
	using JsonFx.Json;
	using System.Xml.Serialization;

	public class Killing : ICloneable
	{
		#region Properties

		[XmlAttribute("target")]
		[JsonName("target")]
		public string Target { get; set; }

		[JsonName("kills")]
		[XmlAttribute("kills")]
		public int Kills { get; set; }

		[JsonName("damage")]
		[XmlAttribute("damage")]
		public float Damage { get; set; }

		#endregion


		public Killing() { }

		public object Clone()
		{
			return new Killing
			{
				Target = Target,
				Kills = Kills,
				Damage = Damage,
			};
		}
	}
}
