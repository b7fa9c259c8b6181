using System;
using System.Xml.Serialization;
using com.fenbenix.td.core;

namespace com.fenbenix.td.map
{
	/// <summary>
	/// One map tile: its scene name, sprite id (gid), type for the path finder, position and the
	/// objects standing on it.
	/// </summary>
	[Serializable]
	public class TileSL
	{
		[XmlAttribute("name")] public string name;
		[XmlAttribute("gid")] public uint gid;
		[XmlAttribute("type")] public TileTypes tileType = TileTypes.Unknown;
		[XmlElement("pos")] public PositionSL pos = new PositionSL();
		[XmlArrayItem("object")] [XmlArray("objects")] public MapObjectSL[] mapObjects = new MapObjectSL[0];
	}
}
