using System;
using System.Xml.Serialization;
using com.fenbenix.td.core;

namespace com.fenbenix.td.map
{
	/// <summary>
	/// An object standing on a tile: a rune, a totem or a tower built there from the start.
	/// </summary>
	[Serializable]
	public class MapObjectSL
	{
		[XmlAttribute("name")] public string name;
		[XmlAttribute("objectType")] public MapObjectTypes objectType;
	}
}
