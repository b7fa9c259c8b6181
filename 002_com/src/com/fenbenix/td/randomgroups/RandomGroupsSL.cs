/*
 * Serializable random loot groups. Each group carries an id, a type, a loot kind, a collected
 * count and a list of random items. The container looks groups up by id.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using JsonFx.Json;
using com.fenbenix.td.core;

namespace com.fenbenix.td.randomgroups
{
    [Serializable]
    public class RandomGroupSL
    {
        [XmlAttribute("id")]
        public Int32 id;

        [XmlAttribute("type")]
        public String type;

        [XmlAttribute("kind")]
        public LootKinds kind;

        [XmlAttribute("collected_count")]
        public Int32 collectedCount;

        [XmlArray("items")]
        [XmlArrayItem(typeof(RandomItemSL), ElementName = "random_item")]
        public RandomItemSL[] random_items;
    }

    [Serializable]
    public class RandomGroupsSL
    {
        [XmlAttribute("name")]
        public String name;

        [XmlArray("data")]
        [XmlArrayItem(typeof(RandomGroupSL), ElementName = "random_group")]
        public RandomGroupSL[] random_groups;

        /// <summary>
        /// This lookup cache is excluded from both XML and JSON serialization. It is built from
        /// random_groups on the first GetGroup call and is not rebuilt, so later changes to that
        /// array are not seen.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        Dictionary<Int32, RandomGroupSL> _dict;

        public RandomGroupSL GetGroup(Int32 id)
        {
            if (_dict == null)
            {
                _dict = new Dictionary<int, RandomGroupSL>();
                foreach (RandomGroupSL g in random_groups)
                {
                    // Dictionary.Add throws on a repeated id, so group ids must be unique.
                    _dict.Add(g.id, g);
                }
            }

            RandomGroupSL res = null;
            _dict.TryGetValue(id, out res);
            return res;
        }

        public LootKinds GetKind(Int32 id)
        {   
            RandomGroupSL res = GetGroup(id);
            if (res != null)
            {
                return res.kind;
            }
            // An unknown id gives LootKinds.None instead of failing.
            return LootKinds.None;
        }
    }
}
