/*
 * Data model for XmlSerializer. CardsSL holds a named card array and one forgeParams element, and
 * CardSL maps each card's XML attributes and child elements to fields. The lookup methods read the
 * deserialized data.
 */
using System.Xml.Serialization;
using UnityEngine;
using System.Linq;

namespace com.fenbenix.td.core {
    public class CardsSL {
        /// <summary>
        /// Returns the first card with a matching key. Returns null when items is null or nothing
        /// matches.
        /// </summary>
        public CardSL GetByKey(Cards key) {
            if(items == null) return null;
            return items.FirstOrDefault(c => c.key == key);
        }

        public ForgeParamsSL GetForgeParams(CardCategories category) {
            return forgeParams;
        }

        [XmlAttribute("name")]
        public string name;

        [XmlArray("data"), XmlArrayItem(typeof(CardSL), ElementName = "item")]
        public CardSL[] items;
        
        [XmlElement("forgeParams")]
        public ForgeParamsSL forgeParams;
    }

    public class CardSL {
        [XmlAttribute("index")]
        public int index;

        [XmlAttribute("key")]
        public Cards key;

        [XmlAttribute("category")]
        public CardCategories category;

        [XmlElement("titleLocalKey")]
        public string titleLocalKey;

        [XmlElement("descritionLocalKey")]
        public string descritionLocalKey;

        [XmlAttribute("sprite_key")]
        public string spriteKey;

        [XmlAttribute("param")]
        public float param;

        [XmlAttribute("rarity")]
        public CardRarity rarity;

        [XmlAttribute("permanent")]
        public bool lastIsPermanent;

        /// <summary>
        /// Field initializers stay in place when an attribute is absent, so cards default to true
        /// here.
        /// </summary>
        [XmlAttribute("is_collect")]
        public bool isCollect = true;

        [XmlAttribute("in_encyclopedia")]
        public bool inEncyclopedia = true;

        /// <summary>
        /// When no name is set, this returns the key's enum name, so serializing writes that name.
        /// </summary>
        [XmlElement("logName")]
        public string logName {
            get { return string.IsNullOrEmpty(_logName) ? key.ToString() : _logName; }
            set { _logName = value; }
        }
        string _logName;

        [XmlElement("forge_settings")]
        public ForgeSL forgeSettings;
    }
}
