/*
 * One entry of a random group, read from XML attributes: category, chance, min and max counts,
 * rg_id, rarity and card key.
 */
using System;
using System.Xml.Serialization;
using com.fenbenix.td.core;
using UnityEngine;

namespace com.fenbenix.td.randomgroups
{
    [Serializable]
    public class RandomItemSL
    {
        [XmlAttribute("category")]
        public RandomGroupsTypes category;

        [XmlAttribute("chance")]
        public float chance;

        [XmlAttribute("min")]
        public int min;

        [XmlAttribute("max")]
        public int max;

        [XmlAttribute("rg_id")]
        public int rg_id;

        [XmlAttribute("rarity")]
        public CardRarity rarity;

        /// <summary>
        /// When the card_key attribute is absent, this stays Cards.None.
        /// </summary>
        [XmlAttribute("card_key")]
        public Cards card_key = Cards.None;
    }
}
