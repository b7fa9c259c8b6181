/*
 * Holds usage statistics for one magic card: how many times it was used and the damage it dealt.
 * Each value is serialized under one shared name for both XML attributes and JSON. Clone copies
 * the four serialized values into a new object and leaves Card unset, so the snapshots made by
 * SessionState are detached from the live counters.
 */
namespace com.fenbenix.td.statistics
{
	using JsonFx.Json;
    using System;
    using System.Xml.Serialization;
    using com.fenbenix.td.core;
    using com.fenbenix.td.model;

    public class MagicCardUsage : ICloneable
    {
		public MagicCardUsage()
		{
		}

        [XmlAttribute("cardId")]
		[JsonName("cardId")]
        public string CardId { get; set; }

		[JsonName("cardKey"), XmlAttribute("cardKey")]
        public Cards CardKey { get; set; }

        [XmlAttribute("uses")]
		[JsonName("uses")]
        public int Uses { get; set; }

        [XmlAttribute("damage")]
		[JsonName("damage")]
        public float Damage { get; set; }

        [JsonIgnore, XmlIgnore]
        public Card Card { get; private set; }

        public object Clone()
        {
            return new MagicCardUsage
            {
                CardId = CardId,
                CardKey = CardKey,
                Uses = Uses,
                Damage = Damage
            };
        }
    }
}
