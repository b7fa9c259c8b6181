/*
 * Defines classes that XmlSerializer maps to and from forge settings XML. Scalar fields become
 * attributes, and arrays become wrapper elements with one child per entry. ForgeParamsSL holds the
 * fuse values plus per-evolution-level and per-rarity tables, and offers a lookup into each. The
 * other classes describe single table rows and modifier distribution patterns.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
public class ForgeParamsSL
{
	[XmlAttribute("fuseIncreasePercent")]
    public int         fuseIncreasePercent; // Процент баффа на плавку
    [XmlAttribute("baseFusePrice")]
    public float       baseFusePrice; // Цена плавки 
	[XmlAttribute("fuseLevelBonus")]
    public float       fuseLevelBonus;

    /// <summary>
    /// Serialized as an evolutionSettings element holding evol children, each an EvolSL whose
    /// fields are attributes, e.g. &lt;evolutionSettings&gt;&lt;evol level="2"
    /// increasePercent="10"/&gt;&lt;/evolutionSettings&gt;.
    /// </summary>
    [XmlArrayItem(typeof(EvolSL), ElementName = "evol")]
    [XmlArray("evolutionSettings")]
    public EvolSL[]    evolutionSettings;
    [XmlArrayItem(typeof(RaritySL), ElementName = "card")]
    [XmlArray("rarity")]
    public RaritySL[]  rarityCardSettings;

	[XmlAttribute("twoOnTwoEvolution")]
	public float twoOnTwoEvolution;

    /// <summary>
    /// Linear scan with no early exit, so if several entries share a level the last one wins.
    /// Returns null when the array is missing or no level matches.
    /// </summary>
    public EvolSL GetSettingsByEvolLevel(int evolLevel)
    {
		EvolSL result = null;
		if(evolutionSettings != null)
		{
	        foreach (EvolSL settings in evolutionSettings)
	        {
	            if (settings.level == evolLevel)
	            {
	                result = settings;
	            }
			}
		}
         
        return result;
    }

    /// <summary>
    /// Same scan keyed on rarity: the last match wins, and null is returned when the array is
    /// missing or nothing matches.
    /// </summary>
    public RaritySL GetSettingsByRarity(CardRarity rarity)
    {
        RaritySL result = null;
		if(rarityCardSettings != null)
		{
	        foreach (RaritySL settings in rarityCardSettings)
	        {
	            if (settings.rarity == rarity)
	            {
	                result = settings;
	            }
	        }
		}

        return result;
    }
}

public class EvolSL
{
    [XmlAttribute("level")]
    public int   level;
    [XmlAttribute("increasePercent")]
    public float increasePercent; // Процент баффа на эволюции
    [XmlAttribute("capacityMod")]
    public float capacityMod; // Модификатор вместилищя!!!
    [XmlAttribute("baseEvolPrice")]
    public float baseEvolPrice; // Цена эволюции для первого уровня
    [XmlAttribute("powerMod")]
    public float powerMod;
}

public class RaritySL
{
    /// <summary>
    /// XmlSerializer reads and writes enum attributes by member name, so the XML value must spell a
    /// CardRarity member exactly.
    /// </summary>
    [XmlAttribute("rarity")]
    public CardRarity rarity;
    [XmlAttribute("levelLimit")]
    public int        levelLimit;
    [XmlAttribute("basePrice")]
    public int        basePrice; // Цена карточки
    [XmlAttribute("pwr")]
    public float      pwr; // Сила!
    [XmlAttribute("capacity")]
    public float      capacity; // Вместилищя
    [XmlAttribute("priceFuseMod")]
    public float      priceFuseMod; // Модификатор цены плавки
    [XmlAttribute("priceEvolMod")]
    public float      priceEvolMod; // Модификатор цены эволюции
	[XmlAttribute("addFusePrice")]
	public float      addFusePrice; // добавка к базовой цене плавки карты
	[XmlAttribute("capacityFuseLevelMod")]
	public float      capacityFuseLevelMod; // коефф па умножение вмещения в зависимости от значения плавки (для карт кроме common)
	[XmlAttribute("priceFuseLevelMod")]
	public float      priceFuseLevelMod; // коэф на умножение цены плавки в зависимости от значения плавки (для карт кроме common)
}

public class ForgeDistributePatternSL
{
	[XmlAttribute("mod")]
	public string                          mod;
	[XmlAttribute("type")]
	public ModifierFieldTypes              type;
	/// <summary>
	/// Integer percent, whereas ForgeAbilityDistributePatternSL below parses its percent as a
	/// float, so fractional values are accepted only there.
	/// </summary>
	[XmlAttribute("percent")]
	public int                             percent;
}

public class ForgeAbilityPatternSL
{
	[NonSerialized]
	[XmlAttribute("abilityType")]
	public AbilityTypes                    abilityType;
	[XmlAttribute("difLocKey")]
	public string                          difLocKey;
	/// <summary>
	/// Serialized as a fields wrapper element with one field child per
	/// ForgeAbilityDistributePatternSL entry.
	/// </summary>
	[XmlArray("fields")]
	[XmlArrayItem(typeof(ForgeAbilityDistributePatternSL), ElementName = "field")]
	public ForgeAbilityDistributePatternSL[] fieldsDistribution;
}

public class ForgeAbilityDistributePatternSL
{
	[XmlAttribute("mod")]
	public string                          mod;
	[XmlAttribute("percent")]
	public float                           percent;
}
}
