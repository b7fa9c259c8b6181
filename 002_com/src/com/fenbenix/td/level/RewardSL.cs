/*
 * XML-serializable reward data. A reward groups optional XP, money and drop parts with an array of
 * cards, and each part is a small class with its own Clone. RewardSL.Clone builds a new reward
 * from clones of each part that is present, so changing the copy's parts leaves the source's parts
 * unchanged.
 */
using System;

using com.fenbenix.td.core;

namespace com.fenbenix.td.level
{
    [Serializable]
    public class RewardMoneySL : ICloneable
    {
        /// <summary>
        /// Base and bonus are read from XML attributes named base and bonus, and both are 0 when
        /// the attribute is absent.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("base")]
        public int baseMoney = 0;
        [System.Xml.Serialization.XmlAttribute("bonus")]
        public int bonus = 0;
        #region ICloneable Members

        public object Clone()
        {
            return new RewardMoneySL()
            {
                baseMoney = baseMoney,
                bonus = bonus
            };
        }

        #endregion
    }

    [Serializable]
    public class RewardXPSL : ICloneable
    {
        [System.Xml.Serialization.XmlAttribute("base")]
        public int baseXP = 0;
        [System.Xml.Serialization.XmlAttribute("bonus")]
        public int bonus = 0;
        #region ICloneable Members

        public object Clone()
        {
            return new RewardXPSL() {
                baseXP = baseXP,
                bonus = bonus
            };
        }

        #endregion
    }


    [Serializable]
    public class RewardDropSL : ICloneable
    {
        /// <summary>
        /// This is -1 when the rg attribute is absent.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("rg")]
        public int rg = -1;
        #region ICloneable Members

        public object Clone()
        {
            return new RewardDropSL() 
            {
                rg = rg
            };
        }

        #endregion
    }

    [Serializable]
    public class RewardSL : ICloneable
    {
        [System.Xml.Serialization.XmlElement(typeof(RewardXPSL), ElementName = "XP")]
        public RewardXPSL rewardXP;
        [System.Xml.Serialization.XmlElement(typeof(RewardMoneySL), ElementName = "Money")]
        public RewardMoneySL rewardMoney;
        [System.Xml.Serialization.XmlElement(typeof(RewardDropSL), ElementName = "DropRg")]
        public RewardDropSL rewardDrop;
        [System.Xml.Serialization.XmlArray("Cards"), System.Xml.Serialization.XmlArrayItem("item")]
        public Cards[] rewardCards;
        #region ICloneable Members

        public object Clone()
        {
            // A missing part stays null in the clone instead of failing on the Clone call. The
            // cards array is passed to CloneUtils.CloneArray without a null check.
            return new RewardSL() 
            {
                rewardXP = rewardXP != null ? rewardXP.Clone() as RewardXPSL : null, 
                rewardDrop = rewardDrop != null ? rewardDrop.Clone() as RewardDropSL : null,
                rewardMoney = rewardMoney != null ? rewardMoney.Clone() as RewardMoneySL : null,
                rewardCards = CloneUtils.CloneArray<Cards>(rewardCards)
            };
        }

        #endregion
    }
}
