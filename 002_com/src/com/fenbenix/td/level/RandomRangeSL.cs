using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.level
{
    /// <summary>
    /// A named random setting of a random map: a value range (min..max) and, for placed objects,
    /// the entities one is picked from.
    /// </summary>
    [Serializable]
    public class RandomRangeSL
    {
        [XmlAttribute("name")] public string name;
        [XmlAttribute("min")] public float min;
        [XmlAttribute("max")] public float max;
        [XmlArrayItem("entity")] [XmlArray("entities")] public RandomRangeEntitySL[] entities;

        /// <summary>
        /// A whole number from min to max, both included.
        /// </summary>
        public int GetIntRandomValue()
        {
            int from = (int)Math.Round(min);
            int to = (int)Math.Round(max);
            if (to < from) return from;
            return UnityEngine.Random.Range(from, to + 1);
        }

        public float GetFloatRandomValue()
        {
            if (max < min) return min;
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// One of the entities, each equally likely; null when there are none.
        /// </summary>
        public RandomRangeEntitySL GetRandomEntity()
        {
            if (entities == null || entities.Length == 0)
                return null;
            return entities[UnityEngine.Random.Range(0, entities.Length)];
        }
    }

    /// <summary>
    /// An object a random setting can place, by its entity name.
    /// </summary>
    [Serializable]
    public class RandomRangeEntitySL
    {
        [XmlAttribute("name")] public string name;
    }
}
