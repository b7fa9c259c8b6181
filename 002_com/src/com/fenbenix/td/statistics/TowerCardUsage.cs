/*
 * Holds usage statistics for one tower card: builds, sales, first and second upgrades, and the
 * damage it dealt. Each value is serialized under one short name shared by XML attributes and
 * JSON. Clone copies every serialized value into a new object but leaves Card unset. This lets
 * SessionState hand out snapshots while it keeps updating its own instances.
 */
using System;
using com.fenbenix.td.core;
using System.Xml.Serialization;
using com.fenbenix.td.model;
using JsonFx.Json;

namespace com.fenbenix.td.statistics
{
    public class TowerCardUsage : ICloneable
    {
		public TowerCardUsage()
		{
		}

        [XmlAttribute("cardId")]
		[JsonName("cardId")]
        public string CardId { get; set; }

		[JsonName("cardKey"), XmlAttribute("cardKey")]
        public Cards CardKey { get; set; }

        [XmlAttribute("builds")]
		[JsonName("builds")]
        public int Builds { get; set; }

		[JsonName("sales"), XmlAttribute("sales")]
        public int Sales { get; set; }

        [XmlAttribute("up1")]
		[JsonName("up1")]
        public int Up1Count { get; set; }

        [XmlAttribute("up2")]
		[JsonName("up2")]
		public int Up2Count { get; set; }
        
        [XmlAttribute("damage")]
		[JsonName("damage")]
        public float Damage { get; set; }

        [JsonIgnore, XmlIgnore]
        public Card Card { get; private set; }

        public object Clone()
        {
            var tu = new TowerCardUsage()
            {
                CardId = CardId,
                CardKey = CardKey,
                Builds = Builds,
                Sales = Sales,
                Up1Count = Up1Count,
                Up2Count = Up2Count,
                Damage = Damage
            };

            return tu;
        }
    }
}
