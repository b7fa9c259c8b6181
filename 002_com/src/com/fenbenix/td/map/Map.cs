using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using com.fenbenix.td.ai;

namespace com.fenbenix.td.map
{
	/// <summary>
	/// A level map as read from its map file (or embedded in a level): the tiles, the camera, the
	/// level's dialogs; at play time also the scene's way points and the prime tile.
	/// </summary>
	[Serializable]
	public class Map<T> where T : IWaypoint
	{
		/// <summary>
		/// On a static-path map the creeps' route is fixed by the road tiles.
		/// </summary>
		[XmlAttribute("staticPath")] public bool isStaticPath;
		[XmlArrayItem("tile")] [XmlArray("tiles")] public TileSL[] tiles = new TileSL[0];
		[XmlElement("mainCamera")] public MapCameraSL mainCamera = new MapCameraSL();
		[XmlArrayItem("dialog")] [XmlArray("dialogs")] public DialogSL[] dialogs = new DialogSL[0];

		/// <summary>
		/// The scene's way points of this map, set by MapManager.
		/// </summary>
		[XmlIgnore] public List<T> waypoints = new List<T>();

		/// <summary>
		/// The tile the prime treasure lies on, or null on maps without a prime; set by MapManager.
		/// </summary>
		[XmlIgnore] public FieldTileEntity primeTile;

		/// <summary>
		/// The tiles row by row: by z, then by x.
		/// </summary>
		[XmlIgnore]
		public TileSL[] OrderedTiles
		{
			get { return tiles.OrderBy(t => t.pos.z).ThenBy(t => t.pos.x).ToArray(); }
		}

		/// <summary>
		/// The tile named as the scene object of that tile, or null.
		/// </summary>
		public TileSL GetTileSLForTile(string tileName)
		{
			foreach (TileSL tile in tiles)
			{
				if (tile.name == tileName)
					return tile;
			}
			return null;
		}
	}
}
