/*
 * Defines serializable level data read from XML or JSON. LevelsSL holds every level definition and
 * finds one with a linear search: by name, key or index paired with a mode, or by a featured
 * achievement key. Each search returns the first match or null. LevelSL describes one level: its
 * scenes, comics, data files, reward, waves, map, unlock rules and starting resources. It can be
 * cloned, or built from the JSON in a difference-tree node. RandomMapsSL looks up random-map
 * entries by key or scene, and AutodeckSL lists candidate cards for each deck slot.
 */
using System;
using System.Xml.Serialization;
using com.fenbenix.objectmodel;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.map;
using com.fenbenix.td.prerequisits;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.xml;
using JsonFx.Json;

// ReSharper disable once InconsistentNaming
namespace com.fenbenix.td.level
{
    [Serializable]
    public class LevelsSL
    {
        [XmlAttribute("name")] public string name;
        [XmlArrayItem("item")] [XmlArray("data")] public LevelSL[] levels;

        /// <summary>
        /// The same name can appear under several modes, so the mode must match too. Only the first
        /// entry with both matching is returned.
        /// </summary>
        public LevelSL GetLevelWithName(string name, GameModes mode)
        {
            foreach (var l in levels)
            {
                if (l.name == name && l.mode == mode)
                {
                    return l;
                }
            }
            return null;
        }

        public LevelSL GetLevelWithKey(string key, GameModes mode)
        {
            foreach (var l in levels)
            {
                if (l.key == key && l.mode == mode)
                {
                    return l;
                }
            }
            return null;
        }

        public LevelSL GetLevelWithIndex(int indx, GameModes mode)
        {
            foreach (var l in levels)
            {
                if (l.index == indx && l.mode == mode)
                {
                    return l;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches Normal-mode levels only and returns the first one whose featuredAchieves
        /// contains the key. Levels without an achievement list are skipped.
        /// </summary>
        public LevelSL GetLevelWithAchieveKey(string key)
        {
            foreach (var l in levels)
            {
                if (l.mode == GameModes.Normal && l.featuredAchieves != null &&
                    Array.Exists(l.featuredAchieves, f => f == key))
                {
                    return l;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new list of the Normal-mode levels in their original order. Changing the list
        /// does not change levels.
        /// </summary>
        public System.Collections.Generic.List<LevelSL> GetUniqueLevels()
        {
            return System.Linq.Enumerable.ToList<LevelSL>(System.Linq.Enumerable.Where<LevelSL>(levels,
                                                    l => l.mode == GameModes.Normal));
        }
    }

    [Serializable]
    public class LevelSL : ICloneable
    {
        [XmlAttribute("name")] public string name;
        [XmlAttribute("key")] public string key;
        [XmlAttribute("mode")] public GameModes mode;
        [XmlElement("index")] public int index;
        [XmlElement("sceneName")] public string sceneName;
        [XmlElement("introComicsName")] public string introComicsName;
        [XmlElement("comicsName")] public string comicsName;
        [XmlElement("mapFile")] public string mapFile;
        [XmlElement("wavesFile")] public string wavesFile;
        [XmlElement("bundleVersion")] public int bundleVersion;
        [XmlArrayItem("achieve")] [XmlArray("achieves")] public string[] featuredAchieves;
        [XmlArrayItem("icon")] [XmlArray("uniqueWaveIcons")] public string[] uniqueWaveIcons;
        [XmlElement(typeof (RewardSL), ElementName = "Reward")] public RewardSL reward;
        [XmlElement("health")] public float health;
        [XmlElement("gold")] public float gold;
        [XmlElement("waves")] public Waves waves;
        [XmlElement("map")]
        [JsonIgnore]
        public Map<MapWaypointEntity> map;
        [XmlElement("grindMap")] public DiffMapSL grindMap;
        [XmlElement("description")] public string description;
        /// <summary>
        /// A fresh GUID is generated on construction. Deserialization replaces it when the guid
        /// attribute is present, and Clone copies it, so a clone keeps the original's identity.
        /// </summary>
        [XmlAttribute("guid")] public String guid = Guid.NewGuid().ToString();
        [XmlElement("unlock_prerequisite")]
        public PrerequisiteSL unlockPrerequisite;
        [XmlElement("card_prerequisite")]
        public PrerequisiteSL cardPrerequisite;
        /// <summary>
        /// Like difficultyCoef below, this field keeps its initializer value when the XML element
        /// is absent.
        /// </summary>
        [XmlElement("map_pattern")] public MapPatterns mapPattern = MapPatterns.Health1;
        [XmlElement("autodeck")] public AutodeckSL autodeck;
        [XmlElement("satellites")] public int satellites;
        [XmlElement("difficultyCoef")] public float difficultyCoef = 1.0f;
        [XmlElement("blockBuild")] public bool blockBuild;

        [XmlIgnore, JsonIgnore]
        public bool IsBossLevel
        {
            // The substring check is case-sensitive and random modes never count. For example, key
            // "Boss02" in Normal mode gives true, while "boss02" gives false.
            get { return !mode.IsRandom() && key.Contains("Boss"); }
        }

        public object Clone()
        {
            // Achievements, wave icons, reward and waves are deep-copied; map, grindMap,
            // prerequisites and autodeck stay shared with the original. blockBuild is copied
            // as is.
            return new LevelSL
            {
                guid = this.guid,
                name = this.name,
                key = this.key,
                mode = this.mode,
                index = this.index,
                mapPattern = this.mapPattern,
                sceneName = this.sceneName,
                introComicsName = this.introComicsName,
                comicsName = this.comicsName,
                mapFile = this.mapFile,
                wavesFile = this.wavesFile,
                bundleVersion = this.bundleVersion,
                featuredAchieves = CloneUtils.CloneArray(this.featuredAchieves),
                uniqueWaveIcons = CloneUtils.CloneArray(this.uniqueWaveIcons),
                reward = this.reward == null ? null : this.reward.Clone() as RewardSL,
                health = this.health,
                gold = this.gold,
                waves = this.waves == null ? null : this.waves.Clone() as Waves,
                map = this.map,
                grindMap = this.grindMap,
                description = this.description,
                unlockPrerequisite = this.unlockPrerequisite,
                cardPrerequisite = this.cardPrerequisite,
                autodeck = this.autodeck,
                satellites = this.satellites,
                difficultyCoef = this.difficultyCoef,
                blockBuild = this.blockBuild,
            };
        }

        public static object Parse(DifferenceTreeNode node)
        {
            var data = node.Data;

            // map is marked JsonIgnore, so a level built this way has no map unless something sets
            // it later.
            var sl = SerializeUtility.JsonStr2Obj<LevelSL>(data);

            return sl;
        }
    }

    //мапа рандомных уровней
    [Serializable]
    public class RandomMapsSL
    {
        [XmlAttribute("name")] public string name;
        [XmlArrayItem("item")] [XmlArray("data")] public RandomMapSL[] maps;
        
        /// <summary>
        /// Despite the parameter being called name, it is compared against each map's key.
        /// </summary>
        public RandomMapSL GetMapWithKey(string name)
        {
            foreach (var l in maps)
            {
                if (l.key == name)
                {
                    return l;
                }
            }
            return null;
        }

        public RandomMapSL GetMapWithScene(string sceneName)
        {
            foreach (var l in maps)
            {
                if (l.sceneName == sceneName)
                {
                    return l;
                }
            }
            return null;
        }
    }

    [Serializable]
    public class AutodeckSL
    {
        /// <summary>
        /// Each slot holds a list of Cards values for the autodeck to draw from. An absent element
        /// leaves that slot null.
        /// </summary>
        [XmlArrayItem("item")] [XmlArray("TowerSlot1")] public Cards[] TowerSlot1;
        [XmlArrayItem("item")] [XmlArray("TowerSlot2")] public Cards[] TowerSlot2;
        [XmlArrayItem("item")] [XmlArray("TowerSlot3")] public Cards[] TowerSlot3;
        [XmlArrayItem("item")] [XmlArray("TowerSlotOthers")] public Cards[] TowerSlotOthers;
        [XmlArrayItem("item")] [XmlArray("MagicSlot1")] public Cards[] MagicSlot1;
        [XmlArrayItem("item")] [XmlArray("MagicSlot2")] public Cards[] MagicSlot2;
    }
}
