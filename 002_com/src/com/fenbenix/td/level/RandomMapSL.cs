/*
 * XML-serializable settings for one map: a key, speed and topology coefficients, a map pattern,
 * scene and map file names, named random ranges, ways and an embedded waypoint map.
 * GetRandomItemWithName looks up one of the random ranges by its name.
 */
using System;
using System.Xml.Serialization;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.map;

namespace com.fenbenix.td.level
{
    [Serializable]
    public class RandomMapSL
    {
        [XmlAttributeAttribute("key")]
        public string key;
        
        [XmlElementAttribute("speed_coef")]
        public float speed_coef = 1f;
        
        [XmlElementAttribute("topology_coef")]
        public float topology_coef = 1.0f;
        
        [XmlElementAttribute("map_pattern")]
        public MapPatterns mapPattern = MapPatterns.Health;

        [XmlElementAttribute("sceneName")]
        public string sceneName;
        
        [XmlElementAttribute("mapFile")]
        public string mapFile;
        
        [XmlElementAttribute("bundleVersion")]
        public int bundleVersion;   //map bundle version
        
        [XmlArrayAttribute("randomSettings")]
        [XmlArrayItem(typeof(RandomRangeSL), ElementName = "rnd")]
        public RandomRangeSL[] rndItems;
        
        [XmlArrayAttribute("ways")]
        [XmlArrayItem(typeof(WaySL), ElementName = "way")]
        public WaySL[] ways;

        [XmlElementAttribute("map")]
        public Map<MapWaypointEntity> map;
        
        public RandomMapSL()
        {
        }

        /// <summary>
        /// Returns the first range whose name matches exactly, or null when nothing matches or
        /// there are no ranges, so callers must handle null.
        /// </summary>
        public RandomRangeSL GetRandomItemWithName(string name)
        {
            if (rndItems == null || rndItems.Length < 1)
                return null;

            foreach (var rnd in rndItems)
            {
                if (rnd.name == name)
                    return rnd;
            }
            return null;
        }
    }
}
