/*
 * SessionOver request that reports how a played level ended. It holds the level key and mode, the
 * outcome, the duration and counters. It also holds usage lists for tower and magic cards and kill
 * lists for totems and creeps. Each list is written as a wrapper element with one child element
 * per item, for example <towers><usage/>...</towers>.
 */
using System.Xml.Serialization;

using JsonFx.Json;

using com.fenbenix.td.core;
using com.fenbenix.td.statistics;

namespace com.fenbenix.td.transaction
{
    [XmlRoot("action")]
    public class SessionAction : ServerAction
    {
        public SessionAction()
        {
        }

        /// <summary>
        /// Only the level key and mode are set here; the outcome, duration, counters and lists keep
        /// their defaults until they are assigned before sending.
        /// </summary>
        public SessionAction( string sessionKey, string levelKey, GameModes mode ) :
            base( ServerActionTypes.SessionOver, sessionKey )
        {
            LevelKey = levelKey;
            Mode = mode;
        }

        [XmlElement("levelKey")]
        [JsonName("levelKey")]
        public string LevelKey { get; set; }

        [XmlElement("mode")]
        [JsonName("mode")]
        public GameModes Mode { get; set; }

        [XmlElement("result")]
        [JsonName("result")]
        public GameStates Result { get; set; }

        [XmlElement("duration")]
        [JsonName("duration")]
        public float Duration { get; set; }

        [XmlElement("life")]
        [JsonName("life")]
        public int Life { get; set; }

        [XmlElement("prime")]
        [JsonName("prime")]
        public int Prime { get; set; }

        [XmlElement("sellPool")]
        [JsonName("sellPool")]
        public int SellPool { get; set; }

        [XmlElement("provocations")]
        [JsonName("provocations")]
        public int Provocations { get; set; }
        
        [XmlArray("towers")]
        [XmlArrayItem("usage")]
        [JsonName("towers")]
        public TowerCardUsage[] Towers { get; set; }

        [XmlArray("magic")]
        [XmlArrayItem("usage")]
        [JsonName("magic")]
        public MagicCardUsage[] Magic { get; set; }

        /// <summary>
        /// Totems and creeps share the Killing item type and the &lt;kill&gt; item name, and differ
        /// only in the wrapper element.
        /// </summary>
        [XmlArray("totemsKilled")]
        [XmlArrayItem("kill")]
        [JsonName("totemsKilled")]
        public Killing[] Totems { get; set; }

        [XmlArray("creepsKilled")]
        [XmlArrayItem("kill")]
        [JsonName("creepsKilled")]
        public Killing[] Creeps { get; set; }
    }
}
