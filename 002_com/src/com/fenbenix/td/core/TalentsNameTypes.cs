/*
 * Talent kinds read from XML. Every XmlEnum string is the same as its member name, so the XML text
 * must match exactly, including IncreaseKillBiuldingsBonusMoney as written. Values run implicitly
 * from 0 across the 31 talents, which leaves MAX at 31.
 */
using System;
using System.Xml.Serialization;


namespace com.fenbenix.td.core
{
	/// <summary>
	/// Типы талантов (Названия типов талантов)
	/// </summary>
	[Serializable]
	public enum TalentsNameTypes
	{

		/// <summary>
		/// IncreaseLevelStartMoney is 0, and reordering or inserting members changes the number of
		/// every later one.
		/// </summary>
		[XmlEnum("IncreaseLevelStartMoney")]
		IncreaseLevelStartMoney,
		[XmlEnum("DecreaseTowerSoldPenalty")]
		DecreaseTowerSoldPenalty,
		[XmlEnum("IncreaseNextWaveBonusMoney")]
		IncreaseNextWaveBonusMoney,
		[XmlEnum("IncreaseFlyingUnitsDamage")]
		IncreaseFlyingUnitsDamage,
		[XmlEnum("IncreaseInvisibleUnitsDamage")]
		IncreaseInvisibleUnitsDamage,
		[XmlEnum("Increase_X_MagicDamage")]
		Increase_X_MagicDamage,
		[XmlEnum("Increase_X_Tower_X_Mod")]
		Increase_X_Tower_X_Mod,
		[XmlEnum("Upgrade_X_Tower_X_Ability")]
		Upgrade_X_Tower_X_Ability,
		[XmlEnum("IncreaseKillBonusMoney")]
		IncreaseKillBonusMoney,
		[XmlEnum("DecreaseTowerPrice")]
		DecreaseTowerPrice,
		[XmlEnum("IncreaseAllTowerStat")]
		IncreaseAllTowerStat,
		[XmlEnum("IncreaseAllMagicStat")]
		IncreaseAllMagicStat,
		[XmlEnum("IncreaseExpBonus")]
		IncreaseExpBonus,
		[XmlEnum("IncreaseSilverBonus")]
		IncreaseSilverBonus,
		[XmlEnum("IncreaseKillBiuldingsBonusMoney")]
		IncreaseKillBiuldingsBonusMoney,
		[XmlEnum("IncreasePrimeSpeed")]
		IncreasePrimeSpeed,
		[XmlEnum("DecreaseUpgradesCost")]
		DecreaseUpgradesCost,
		[XmlEnum("DecreaseMagicCooldown")]
		DecreaseMagicCooldown,
		/// <summary>
		/// Each slot count has its own member, with no parameter; Open5TowerSlot is 18.
		/// </summary>
		[XmlEnum("Open5TowerSlot")]
		Open5TowerSlot,
		[XmlEnum("Open6TowerSlot")]
		Open6TowerSlot,
		[XmlEnum("Open7TowerSlot")]
		Open7TowerSlot,
		[XmlEnum("Open2MagicSlot")]
		Open2MagicSlot,
		[XmlEnum("Open3MagicSlot")]
		Open3MagicSlot,
		[XmlEnum("ChangeCardLimit")]
		ChangeCardLimit,
		[XmlEnum("DecreaseFuseCost")]
		DecreaseFuseCost,
		[XmlEnum("DecreaseEvolveCost")]
		DecreaseEvolveCost,
		[XmlEnum("DecreaseCardSellPenalty")]
		DecreaseCardSellPenalty,
		/// <summary>
		/// The combined And members are values of their own, not bitwise unions of the single
		/// talents. The enum has no Flags attribute, and IncreaseFlyingAndInvisibleUnitsDamage is
		/// simply 27.
		/// </summary>
		[XmlEnum("IncreaseFlyingAndInvisibleUnitsDamage")]
		IncreaseFlyingAndInvisibleUnitsDamage,
		[XmlEnum("DecreaseCardAndTowerSellPenalty")]
		DecreaseCardAndTowerSellPenalty,
		[XmlEnum("DecreaseFuseAndEvolveCost")]
		DecreaseFuseAndEvolveCost,
		[XmlEnum("IncreaseNextWaveBonusAndPrimeSpeed")]
		IncreaseNextWaveBonusAndPrimeSpeed,
		/// <summary>
		/// MAX also has an XmlEnum, so the text MAX in XML parses to 31 like any talent.
		/// </summary>
		[XmlEnum("MAX")]
		MAX

	}
}
