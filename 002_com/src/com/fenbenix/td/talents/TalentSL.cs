/*
 * XML-serialized talent definitions: TalentSL holds a talent's price, unlock level, tree position,
 * parent requirements, target entity filters and per-level descriptions, and TalentDescriptionSL
 * holds each level's localization keys, modifier and abilities. GetDescriptionWithLevel looks up
 * one level's localized text.
 */
namespace com.fenbenix.td.talents
{
	using System;
	using com.fenbenix.td.core;
	using com.fenbenix.td.affecting.abilities;
	using com.fenbenix.td.affecting.modifiers;

	[Serializable]
	public class TalentSL
	{
		/// <summary>
		/// XmlSerializer needs these public fields; attributes missing from the XML leave the
		/// default 0 or null.
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute("uniqueName")]
		public string uniqueName;
		[System.Xml.Serialization.XmlAttributeAttribute("type")]
		public TalentsNameTypes type;
		[System.Xml.Serialization.XmlAttributeAttribute("price")]
		public int price;
		[System.Xml.Serialization.XmlAttributeAttribute("currency")]
		public Currency currency;
		[System.Xml.Serialization.XmlAttributeAttribute("minPlayerLevel")]
		public int minPlayerLevel;
		[System.Xml.Serialization.XmlAttributeAttribute("icon")]
		public string icon;
		[System.Xml.Serialization.XmlAttributeAttribute("levelInColumn")]
		public int levelInColumn;
		[System.Xml.Serialization.XmlAttributeAttribute("numColumn")]
		public int numColumn;
		[System.Xml.Serialization.XmlAttributeAttribute("positionInLine")]
		public int positionInLine;
		[System.Xml.Serialization.XmlAttributeAttribute("maxInLine")]
		public int maxInLine;
		/// <summary>
		/// Read from a requirement element holding one parents string per entry; if the element is
		/// absent the array stays null.
		/// </summary>
		[System.Xml.Serialization.XmlArrayAttribute("requirement")]
		[System.Xml.Serialization.XmlArrayItemAttribute(typeof(string), ElementName = "parents")]
		public string[] requirement;
		[System.Xml.Serialization.XmlArrayAttribute("gameEntityTypes")]
		[System.Xml.Serialization.XmlArrayItemAttribute(typeof(string), ElementName = "type")]
		public string[] gameEntityTypes;
		[System.Xml.Serialization.XmlArrayAttribute("gameEntityNames")]
		[System.Xml.Serialization.XmlArrayItemAttribute(typeof(string), ElementName = "name")]
		public string[] gameEntityNames;
		[System.Xml.Serialization.XmlArrayAttribute("description")]
		[System.Xml.Serialization.XmlArrayItemAttribute(typeof(TalentDescriptionSL), ElementName = "level")]
		public TalentDescriptionSL[] description;

        /// <summary>
        /// Returns the localized text of the first description whose level matches, or null when
        /// none does; description must not be null or the loop throws.
        /// </summary>
        public string GetDescriptionWithLevel(int level)
        {
            foreach (TalentDescriptionSL tds in description)
            {
                if (tds.level == level)
                {
                    return Localization.instance.Get(tds.locKey);
                }
            }
            return null;
        }
	}
	[Serializable]
	public class TalentDescriptionSL
	{
		/// <summary>
		/// Filled from the index attribute; GetDescriptionWithLevel matches on it.
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute("index")]
		public int level;
		/// <summary>
		/// Field locKey is read from the locKeyDescr attribute and field locKeyDescr from locKey.
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute("locKeyDescr")]
		public string locKey;
		[System.Xml.Serialization.XmlAttributeAttribute("locKey")]
		public string locKeyDescr;

		/// <summary>
		/// A single optional modifier element; absent means null.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(typeof(ModifierSL), ElementName = "modifier")]
		public ModifierSL modifier;

		[System.Xml.Serialization.XmlArray("abilities")]
		[System.Xml.Serialization.XmlArrayItem(typeof(AbilitySL), ElementName = "ability")]
		public AbilitySL[] talentAbilities;
	}
}
