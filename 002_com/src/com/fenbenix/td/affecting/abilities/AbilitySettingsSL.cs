/*
 * Holds the XML-mapped settings of one ability, as read by Ability and its subclasses for type,
 * trigger, chance, timing, health, speed and effect values. CloneSettings gives an ability its own
 * copy of the value fields, and GetValueString shows the first non-zero health or speed value for
 * display.
 */
using System;
using System.Xml.Serialization;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
	[System.Serializable]
	public class AbilitySettingsSL
	{
	    /// <summary>
	    /// Фильтр эффекта
	    /// </summary>
	    [XmlElement("entityTypeFilter")]
	    public string entityTypeFilter;

		/// <summary>
		/// [NonSerialized] hides this from Unity's serializer, but XmlSerializer does not honour
		/// it, so the XML element is still read; the same holds for deminishAbility and
		/// abilitiesList.
		/// </summary>
		[NonSerialized]
		[XmlElement("abilityType")]
		public AbilityTypes abilityType;

		[XmlElement("trigger")]
		public AbilityTriggers trigger;

		[XmlElement("healthPercent")]
		public float healthPercent;

		/// <summary>
		/// Read as a percent of the target's default speed, so 25 adds a quarter of it.
		/// </summary>
		[XmlElement("speedPercent")]
		public float speedPercent;

		[XmlElement("healthReal")]
		public float healthReal;

		[XmlElement("speedReal")]
		public float speedReal;

		[XmlElement("tickDuration")]
		public float tickDuration;

		/// <summary>
		/// A float count: a negative value lets Update tick without limit, and 0 disables ticking.
		/// </summary>
		[XmlElement("tickCount")]
		public float tickCount;

		[XmlElement("tickSize")]
		public float tickSize;

		/// <summary>
		/// Compared with a uniform value in [0,1), so 0.3 passes about 30 percent of rolls; 0 means
		/// always.
		/// </summary>
		[XmlElement("chance")]
		public float chance;

		[XmlElement("radius")]
		public float radius;

		/// <summary>
		/// Above 0 gives a timed ability, below 0 a passive one with unlimited ticks; ignored when
		/// tickDuration is set, except for the sign.
		/// </summary>
		[XmlElement("durationSeconds")]
		public float durationSeconds;

		[XmlElement("goldReal")]
		public float goldReal;

		[XmlElement("goldPercent")]
		public float goldPercent;

		[XmlElement("spawnEnemyType")]
		public string spawnEnemyType;

		[XmlElement("spawnEnemyCount")]
		public int spawnEnemyCount;

		[XmlElement("spawnEnemyDelay")]
		public float spawnEnemyDelay;

		[XmlElement("stepCount")]
		public int stepCount;

		[XmlElement("isAbsolute")]
		public bool isAbsolute;

		[XmlElement("notReplaceable")]
		public bool notReplaceable;

		/// <summary>
		/// Measured on the parent component's PlayTime; 0 turns the cooldown off.
		/// </summary>
		[XmlElement("cooldown")]
		public float cooldown;		

		[NonSerialized]
		[XmlElement("deminishAbility")]
		public AbilityTypes deminishAbility;

		[NonSerialized]
		[XmlArrayItemAttribute(typeof(AbilityTypes), ElementName = "ability")]
		[XmlArrayAttribute("abilitiesList")]
		public AbilityTypes[] abilitiesList;

		[XmlElement(typeof(ModifierSL), ElementName = "boosterModifier")]
		public ModifierSL boosterModifier;

		[XmlElement(ElementName = "fx")]
		public AbilityFXSL fx;

		[XmlArrayItemAttribute(typeof(GameEntitySFXSL), ElementName = "event")]
		[XmlArrayAttribute("sfx")]
		public GameEntitySFXSL[] sfx;

        [XmlElement(typeof(NotificationSL), ElementName = "notification")]
        public NotificationSL notification;

		/// <summary>
		/// Every field is copied, but only shallowly: fx, sfx, notification, boosterModifier and
		/// abilitiesList stay shared. For example, the relativeVolume written by PlayAbilitySound
		/// reaches every clone.
		/// </summary>
		public AbilitySettingsSL CloneSettings()
		{
            return new AbilitySettingsSL
            {
                abilityType = abilityType,
                trigger = trigger,
                healthPercent = healthPercent,
                speedPercent = speedPercent,
                healthReal = healthReal,
                speedReal = speedReal,
                tickDuration = tickDuration,
                tickCount = tickCount,
                tickSize = tickSize,
                chance = chance,
                cooldown = cooldown,
                radius = radius,
                durationSeconds = durationSeconds,
                goldReal = goldReal,
                goldPercent = goldPercent,
                isAbsolute = isAbsolute,
                spawnEnemyType = spawnEnemyType,
                spawnEnemyCount = spawnEnemyCount,
                spawnEnemyDelay = spawnEnemyDelay,
                abilitiesList = abilitiesList,
                deminishAbility = deminishAbility,
                fx = fx,
                sfx = sfx,
                notification = notification,
                boosterModifier = boosterModifier,
                stepCount = stepCount,
                notReplaceable = notReplaceable,
                entityTypeFilter = entityTypeFilter
            };
		}


		/// <summary>
		/// Checks in this order and returns the first non-zero value: healthPercent, speedPercent,
		/// healthReal, speedReal. For example, healthPercent 0 and speedPercent -30 give "-30%".
		/// The number uses the current culture's format.
		/// </summary>
		public string GetValueString()
		{
			if (healthPercent != 0) return healthPercent.ToString() + "%";
			if (speedPercent != 0) return speedPercent.ToString() + "%";
			if (healthReal != 0) return healthReal.ToString();
			if (speedReal != 0) return speedReal.ToString();
			return "0";
		}
	}
}
