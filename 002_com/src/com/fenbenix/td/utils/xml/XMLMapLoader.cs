using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using com.fenbenix.td.map;
using UnityEngine;

namespace com.fenbenix.td.utils.xml
{
	/// <summary>
	/// Reads the game's XML text files.
	/// </summary>
	public static class XMLMapLoader
	{
		/// <summary>
		/// Folder of the map files under Resources; a map file is a &lt;map&gt; element as in the
		/// levels file.
		/// </summary>
		public const string MAPS_FOLDER = "TextResources/Maps/";

		private static readonly Dictionary<string, Map<MapWaypointEntity>> _cache = new Dictionary<string, Map<MapWaypointEntity>>();

		/// <summary>
		/// The asset's text without the byte order mark that some editors put before the XML declaration.
		/// </summary>
		public static string GetTextWithoutBOM(TextAsset asset)
		{
			return asset.text.TrimStart('\uFEFF');
		}

		/// <summary>
		/// Reads the map file. useCache returns the map read before for this file (do not edit
		/// it); otherwise a fresh copy is read. withDialogs false leaves the dialogs out. A
		/// diffMap (of a generated level) replaces the tiles of the same name and the camera.
		/// Returns null when the file is missing.
		/// </summary>
		public static Map<MapWaypointEntity> LoadMapFile(string mapFile, bool useCache, bool withDialogs, DiffMapSL diffMap)
		{
			Map<MapWaypointEntity> map;
			if (useCache && diffMap == null && withDialogs && _cache.TryGetValue(mapFile, out map))
				return map;

			TextAsset asset = Resources.Load(MAPS_FOLDER + Path.GetFileNameWithoutExtension(mapFile)) as TextAsset;
			if (asset == null)
			{
				Logger.LogError("No map file: " + mapFile);
				return null;
			}

			XmlSerializer serializer = new XmlSerializer(typeof(Map<MapWaypointEntity>), new XmlRootAttribute("map"));
			using (StringReader reader = new StringReader(GetTextWithoutBOM(asset)))
			{
				map = (Map<MapWaypointEntity>)serializer.Deserialize(reader);
			}

			if (!withDialogs)
				map.dialogs = new DialogSL[0];

			if (diffMap != null)
			{
				if (diffMap.grindTiles != null)
				{
					foreach (TileSL grindTile in diffMap.grindTiles)
					{
						for (int i = 0; i < map.tiles.Length; i++)
						{
							if (map.tiles[i].name == grindTile.name)
								map.tiles[i] = grindTile;
						}
					}
				}
				if (diffMap.mainCamera != null)
					map.mainCamera = diffMap.mainCamera;
			}

			if (useCache && diffMap == null && withDialogs)
				_cache[mapFile] = map;

			return map;
		}
	}
}
