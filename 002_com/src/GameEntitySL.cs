/*
 * XML-mapped records describing a game entity: identity and type, FX and sound settings, upgrades,
 * random spawn rules, data events and an unlock prerequisite. GameEntitySL also derives creep
 * figures from its setting's modifier and caches an HPS score on first read. GameEntityEventsSL
 * resolves the named events that GameEntity forwards to the global event manager.
 */
using System;
using JsonFx.Json;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.core;
using com.fenbenix.td.prerequisits;
using UnityEngine;
using System.Xml.Serialization;

[Serializable]
public class GameEntitySL
{
	#region xml

	[XmlAttribute("name")]
	public string name;

	[XmlAttribute("type")]
	public string type;

	[XmlAttribute("shootType")]
	public ShootTypes shootType;

	[XmlAttribute("waitForRotationAngle")]
	public float waitForRotationAngle;

	[XmlAttribute("default_icon")]
	public string defaultIcon;

	[XmlElement("isOccupiable")]
	public bool isOccupiable;

	[XmlElement("fx",
		typeof (GameEntityFXSL), ElementName = "fx")]
	public GameEntityFXSL fx;

	[XmlArray("sfx")]
	[XmlArrayItem(typeof (GameEntitySFXSL), ElementName = "event")]
	public GameEntitySFXSL[] sfx;

	[XmlElement("setting", typeof (SettingSL), ElementName = "setting")]
	public SettingSL setting;

	[XmlArray("upgrades")]
	[XmlArrayItem("upgrade")]
	public SettingSL[] upgrades;

	/// <summary>
	/// These four fields carry no Xml attributes, so XmlSerializer maps them to elements named
	/// after the fields.
	/// </summary>
	public int tier;
	public string title;
	public string description;
	public string groups;

	[XmlElement(typeof (RandomRulesSL), ElementName = "random_rules")]
	public RandomRulesSL randomRules = null;

	[XmlElement(typeof (GameEntityPropertiesSL), ElementName = "properties")]
	public GameEntityPropertiesSL properties = null;

	[XmlElement(typeof (GameEntityEventsSL), ElementName = "entityEvents")]
	public GameEntityEventsSL entityEvents;

	/// <summary>
	/// Stays -1 when the encyclopedia element is absent.
	/// </summary>
	[XmlElement(typeof (int), ElementName = "encyclopedia")]
	public int encyclopediaNum = -1;

	public string titleLocKey = "#MAP_OBJECT_RANGE_RUNE_DESCRIPTION";
	public string descriptionLocKey = "#MAP_OBJECT_RANGE_RUNE_DESCRIPTION";

	[XmlElement(typeof (PrerequisiteSL), ElementName = "unlock_prerequisite")]
	public PrerequisiteSL unlock_prerequisite = new PrerequisiteSL();

	#endregion

	#region calc

	/// <summary>
	/// A negative value means not yet computed. The first read of creepHPS stores the result, so
	/// later changes to setting or preferences are not reflected.
	/// </summary>
	[JsonIgnore, XmlIgnore]
	// hps for all creep instaces, compressed into single composite instance
	private float _calcedHPS = -1.0f; //init as not calced
	// main factors: creep's speed and hp

	public float creepHPS
	{
		get
		{
			if (_calcedHPS < 0.0f)
			{
				float hp = setting.modifier.GetValueByType(ModifierFieldTypes.Health);
				float speed = setting.modifier.GetValueByType(ModifierFieldTypes.Speed) / 75f;
				// Without random rules the swarm factor is 1.
				_calcedHPS = hp * speed * (randomRules != null ? randomRules.swarm : 1);

				if (setting != null && setting.abilities != null)
				{
					GameEntitiesSL creeps = ResourceManager.Instance.Creeps;

					for (int j = 0; j < setting.abilities.Length; j++)
					{
						AbilitySL ability = setting.abilities[j];
						if (ability.settings.abilityType == AbilityTypes.Transporter)
						{
							GameEntitySL nestedUnit = creeps.GetEntityWithName(ability.settings.spawnEnemyType);
							_calcedHPS += ability.settings.spawnEnemyCount *
							              nestedUnit.setting.modifier.GetValueByType(ModifierFieldTypes.Health) *
							              nestedUnit.setting.modifier.GetValueByType(ModifierFieldTypes.Speed) /
							              75f;
						}
					}
				}

				// effects
				if (groups == "immune")
				{
					// The immune, air and swarm cases each multiply the total by one minus a
					// preference read as a float. Each preference defaults to "0", which leaves
					// the total unchanged, and the swarm case applies only when swarm is above 1.
					_calcedHPS *= 1.0f - GlobalPreferences.Instance
						.GetValue("immuneHPSBonus", "0").ToFloat();
				}
				if ((setting.modifier.GetEnemyType() & EnemyBitFlags.Air) != 0)
				{
					_calcedHPS *= 1.0f - GlobalPreferences.Instance
						.GetValue("flyHPSBonus", "0").ToFloat();
				}
				if (randomRules != null && randomRules.swarm > 1)
				{
					_calcedHPS *= 1.0f - GlobalPreferences.Instance
						.GetValue("swarmHPSBonus", "0").ToFloat();
				}
			}

			return _calcedHPS;
		}
	}

	public float creepReward
	{
		get
		{
			return setting.modifier
				.GetValueByType(ModifierFieldTypes.Gold);
		}
	}

	public float creepBaseSpeed
	{
		get
		{
			return setting.modifier
				.GetValueByType(ModifierFieldTypes.Speed);
		}
	}

	/// <summary>
	/// Same speed divided by 75 as the factor used in creepHPS.
	/// </summary>
	public float creepEffectiveSpeed
	{
		get
		{
			return setting.modifier.GetValueByType(ModifierFieldTypes.Speed) / 75f;
		}
	}

	#endregion
}

[Serializable]
public class GameEntityFXSL
{
    [XmlElement("spawnFX")]
	public AbilityFXSL spawnFX;

    [XmlElement("deathFX")]
	public AbilityFXSL deathFX;

    [XmlElement("shootFX")]
	public AbilityFXSL shootFX;

    [XmlElement("entityFX")]
	public AbilityFXSL entityFX;
}

[Serializable]
public class GameEntityPropertiesSL
{
	[XmlElement("health")]
	public string health;

	[XmlElement("speed")]
	public string speed;

	[XmlElement("range")]
	public string range;
}

[Serializable]
public class RandomRulesSL
{
	[XmlElement("spawn_time_min")]
	public float spawnTimeMin;

	[XmlElement("spawn_time_max")]
	public float spawnTimeMax;

	[XmlElement("swarm")]
	public int swarm;
}

[Serializable]
public class GameEntityEventsSL
{
	[XmlArray("events")]
	[XmlArrayItem(typeof (GameEntityEventSL), ElementName = "event")]
	public GameEntityEventSL[] events;

	/// <summary>
	/// Returns the first event with a matching name, or null when there is no array or no match.
	/// </summary>
	public GameEntityEventSL GetEventByName(string eventName)
	{
		if (events == null)
			return null;
		for (int i = 0; i < events.Length; i++)
		{
			if (events[i].eventName == eventName)
				return events[i];
		}
		return null;
	}

	/// <summary>
	/// Zero when the array is missing; GameEntity checks this before looking any event up.
	/// </summary>
	public int GetCount()
	{
		return events == null ? 0 : events.Length;
	}
}

[Serializable]
public class GameEntityEventSL
{
	[XmlAttribute("eventName")]
	public string eventName;

	[XmlAttribute("value")]
	public string value;

	/// <summary>
	/// The element's inner text, which GameEntity passes to the global event manager together with
	/// value.
	/// </summary>
	[XmlText]
	public string text;
}

[Serializable]
public class GameEntitySFXSL
{
	[XmlAttribute("eventName")]
	public string eventName;

	[XmlAttribute("source")]
	public string source;

	[XmlAttribute("timeScale")]
	public bool timeScale;

	[XmlAttribute("sessionLimit")]
	public int sessionLimit;

	/// <summary>
	/// Kept at 1 when the attribute is absent or a constructor does not set it.
	/// </summary>
	[XmlAttribute("relativeVolume")]
	public float relativeVolume = 1.0f;

	[XmlAttribute("unique")]
	public bool unique;

	[XmlAttribute("ableToCut")]
	public bool ableToCut;

	/// <summary>
	/// Kept true unless the attribute or the five-argument constructor sets it.
	/// </summary>
	[XmlAttribute("pausable")]
	public bool pausable = true;

	/// <summary>
	/// XmlSerializer needs this parameterless constructor. The other constructors leave unset
	/// fields at their defaults, e.g. the two-argument form keeps relativeVolume 1 and pausable
	/// true.
	/// </summary>
	public GameEntitySFXSL() {}

	public GameEntitySFXSL(string _source, bool _timeScale)
	{
		source = _source;
		timeScale = _timeScale;
	}

	public GameEntitySFXSL(string _source, bool _timeScale, int _sessionLimit, float _relativeVolume)
	{
		source = _source;
		timeScale = _timeScale;
		sessionLimit = _sessionLimit;
		relativeVolume = _relativeVolume;
	}

	public GameEntitySFXSL(string _source, bool _timeScale, int _sessionLimit, float _relativeVolume, bool _pausable)
	{
		source = _source;
		timeScale = _timeScale;
		sessionLimit = _sessionLimit;
		relativeVolume = _relativeVolume;
		pausable = _pausable;
	}
}

[Serializable]
public class VoiceSFXSL
{
	[XmlAttribute("delay")]
	public float delay;

	[XmlAttribute("source")]
	public string source;
}
