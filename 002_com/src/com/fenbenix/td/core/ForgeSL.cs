/*
 * Holds forge settings read from XML: the "distributePattern" and "distributeAbilitiesPattern"
 * item arrays, plus a fuseMod attribute that defaults to 1.
 */
using System.Xml.Serialization;
using com.fenbenix.td.core;

namespace com.fenbenix.td.core
{
    public class ForgeSL
    {
        [XmlArray("distributePattern")]
        [XmlArrayItem(typeof(ForgeDistributePatternSL), ElementName = "item")]
        public ForgeDistributePatternSL[] items;

        [XmlArray("distributeAbilitiesPattern")]
        [XmlArrayItem(typeof(ForgeAbilityPatternSL), ElementName = "item")]
        public ForgeAbilityPatternSL[] abilities;

        [XmlAttribute("fuseMod")]
        public float fuseMod = 1.0f;

        /// <summary>
        /// The loop keeps overwriting percent, so the last item matching both mod and type wins;
        /// the result is 0 when nothing matches or items is null.
        /// </summary>
        public int GetPercentByType(string mod, ModifierFieldTypes type)
        {
            int percent = 0;
            if(null != items)
            {
                foreach (ForgeDistributePatternSL item in items)
                {
                    if (item.mod == mod && item.type == type)
                    {
                        percent = item.percent;
                    }
                }
            }

            return percent;
        }

        /// <summary>
        /// Returns the key of the first matching ability, or an empty string when nothing matches
        /// or abilities is null.
        /// </summary>
        public string GetAbilityDiffLocKey(AbilityTypes abilityType)
        {
            if(null != abilities)
            {
                foreach (ForgeAbilityPatternSL ability in abilities)
                {
                    if (ability.abilityType == abilityType)
                    {
                        return ability.difLocKey;
                    }
                }
            }

            return string.Empty;
        }
    }
}
