using System;
using System.Xml.Serialization;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.level;

namespace com.fenbenix.td.core
{
    /// <summary>
    /// The templates random ("grind") levels are generated from, one per story level key and mode.
    /// </summary>
    [Serializable]
    public class RandomsSL
    {
        [XmlAttribute("name")] public string name;
        [XmlArrayItem("item")] [XmlArray("data")] public RandomSL[] levels;

        /// <summary>
        /// The template with this key and mode; null when there is none.
        /// </summary>
        public RandomSL GetLevel(string key, GameModes mode)
        {
            if (levels == null) return null;
            foreach (var l in levels)
            {
                if (l.key == key && l.mode == mode)
                    return l;
            }
            return null;
        }
    }

    /// <summary>
    /// Template of a random level: the level data copied as is, the ranges the start gold and
    /// health are rolled in, the maps one is picked from, and the rules the waves are rolled by.
    /// Chances are percents.
    /// </summary>
    [Serializable]
    public class RandomSL
    {
        [XmlAttribute("key")] public string key;
        [XmlAttribute("mode")] public GameModes mode;
        [XmlAttribute("name")] public string name;
        [XmlElement("description")] public string description;
        [XmlElement(typeof(RewardSL), ElementName = "Reward")] public RewardSL reward;
        [XmlArrayItem("achieve")] [XmlArray("achieves")] public string[] featuredAchieves;

        [XmlElement("start_gold_min")] public int start_gold_min;
        [XmlElement("start_gold_max")] public int start_gold_max;
        [XmlElement("start_health_min")] public int start_health_min;
        [XmlElement("start_health_max")] public int start_health_max;
        [XmlElement("difficultyCoef")] public float difficultyCoef = 1.0f;

        [XmlArrayItem("map")] [XmlArray("randomMaps")] public string[] randomMaps;

        [XmlArrayItem("creep")] [XmlArray("creeps_minor")] public RandomCreepSL[] creeps_minor;
        [XmlElement("creeps_minor_count")] public int creeps_minor_count;
        [XmlArrayItem("creep")] [XmlArray("creeps_major")] public RandomCreepSL[] creeps_major;
        [XmlElement("creeps_major_count")] public int creeps_major_count;
        [XmlArrayItem("creep")] [XmlArray("creeps_included")] public RandomCreepSL[] creeps_included;

        [XmlElement("waves_count_min")] public int waves_count_min;
        [XmlElement("waves_count_max")] public int waves_count_max;
        [XmlElement("progress_coef")] public float progress_coef = 1.0f;
        [XmlElement("ability_chance")] public float ability_chance;
        [XmlElement("included_wave_chance")] public float included_wave_chance;
        [XmlArrayItem("ability")] [XmlArray("abilities")] public AbilitySL[] abilities = new AbilitySL[0];

        /// <summary>
        /// Creep count of the first wave of a creep group (from the group's entry among the minor,
        /// major or included creeps); 1 when the group has no entry.
        /// </summary>
        public int GetCountStart(string group)
        {
            RandomCreepSL rc = FindCreepGroup(group);
            return rc != null ? rc.count_start : 1;
        }

        /// <summary>
        /// How many creeps each further wave of the group adds; 0 when the group has no entry.
        /// </summary>
        public int GetCountIncrement(string group)
        {
            RandomCreepSL rc = FindCreepGroup(group);
            return rc != null ? rc.count_increment : 0;
        }

        private RandomCreepSL FindCreepGroup(string group)
        {
            foreach (var list in new[] { creeps_minor, creeps_major, creeps_included })
            {
                if (list == null) continue;
                foreach (var rc in list)
                {
                    if (rc.type == group)
                        return rc;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A creep group (GameEntitySL.groups) a random level may roll, with the creep count of its
    /// first wave and the growth per further wave.
    /// </summary>
    [Serializable]
    public class RandomCreepSL
    {
        [XmlAttribute("type")] public string type;
        [XmlAttribute("count_start")] public int count_start = 1;
        [XmlAttribute("count_increment")] public int count_increment;
    }
}
