using System;
using System.Xml.Serialization;
using com.fenbenix.td.affecting.modifiers;

namespace com.fenbenix.td.map
{
	/// <summary>
	/// The changes a generated (grind) level makes to its map file: replaced tiles, a Gold/Lives
	/// modifier and the camera.
	/// </summary>
	[Serializable]
	public class DiffMapSL
	{
		[XmlElement("mapFile")] public string mapFile;
		[XmlArrayItem("tile")] [XmlArray("grindTiles")] public TileSL[] grindTiles;
		[XmlElement("modifier")] public ModifierSL modifier;
		[XmlElement("mainCamera")] public MapCameraSL mainCamera;
	}
}
