/*
 * Holds a named, XML-loaded list of talents with their level values and looks a talent up by its
 * uniqueName.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace com.fenbenix.td.talents
{
    [Serializable]
    public class TalentsSL
    {
        [XmlAttributeAttribute("name")]
        public string name;
        
        [XmlArrayAttribute("levels")]
        [XmlArrayItemAttribute(typeof(int), ElementName = "level")]
        public int[] levels;

        [XmlArrayAttribute("data")]
        [XmlArrayItemAttribute(typeof(TalentSL), ElementName = "item")]
        public TalentSL[] talents;

        private Dictionary<string, TalentSL> _talentsDict;


        /// <summary>
        /// The name index is built once, on first use, from the talents array. A duplicate
        /// uniqueName makes Dictionary.Add throw, and an unknown name returns null.
        /// </summary>
        public TalentSL GetTalentWithName(string name)
        {
            if (talents == null)
                return null;

            if (_talentsDict == null)
            {
                _talentsDict = new Dictionary<string, TalentSL>();
                foreach (TalentSL i in talents)
                {
                    _talentsDict.Add(i.uniqueName, i);
                }
            }

            TalentSL result = null;

            _talentsDict.TryGetValue(name, out result);

            return result;  
        }
    }
}
