/*
 * Holds XML-mapped ability data and one ability behaviour. AbilitiesSL wraps a list of AbilitySL
 * entries, and each entry turns its AbilitySettingsSL into a live ability through
 * Ability.CreateAbility, either sharing those settings or working on a copy. AbilityFXSL describes
 * the visual effect that the settings point to. AbilityAccelerator raises the target's speed: on
 * apply it adds a share of the target's default speed to the modifier and keeps that amount, and
 * on unapply it writes the same amount into the modifier again.
 */
using System.Xml;
using System.Xml.Serialization;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
	[System.Serializable]
	public class AbilitiesSL
	{
		[XmlArrayAttribute("abilities")]
		[XmlArrayItemAttribute("ability")]
		public AbilitySL[] abilities;

		public AbilitiesSL()
		{
			// Starting with an empty array lets isEmpty answer true for a new instance without a
			// null check.
			abilities = new AbilitySL[0];
		}
		public bool isEmpty
		{
			get { return abilities.Length <= 0; }
		}
	}


	[System.Serializable]
	public class AbilitySL
	{
		[XmlAttribute("hps_percent")]
		public float hps_percent;

		[XmlElement("settings")]
		public AbilitySettingsSL settings;

		public AbilitySL()
		{
			settings = new AbilitySettingsSL();
		}

		public IAbility GetAbility()
		{
		    // The returned ability keeps this same settings object, so a change made through
		    // either one is seen by both; GetAbilityClone gives the ability its own copy of the
		    // value fields.
		    return Ability.CreateAbility(settings);
		}

		public IAbility GetAbilityClone()
		{
            return Ability.CreateAbility(settings.CloneSettings());
		}
	}

	[System.Serializable]
	public class AbilityFXSL
	{
		[XmlAttribute("duration")]
		public float duration;

		[XmlAttribute("follow")]
		public bool follow;

		/// <summary>
		/// Takes the element's text content as the effect name, while duration and follow come from
		/// attributes.
		/// </summary>
		[XmlText]
		public string name;
	}


	public class AbilityAccelerator : Ability
	{
		private float _abilitySpeed;

		public AbilityAccelerator()
		{

		}

		public AbilityAccelerator(AbilitySettingsSL settings) : base(settings)
		{
			
		}



		public float abilitySpeed
		{
			get { return _abilitySpeed; }
		}



		/// <summary>
		/// Acts only after the base checks pass (cooldown, CouldBeApplied, Deactivated), and
		/// Destination must be an IGameEntity for the cast. The bonus is the default value of the
		/// target's current Speed field scaled by speedPercent as a percent: default 4 with
		/// speedPercent 25 gives 4*25*0.01 = 1. Returns false when the target has no current
		/// modifier, no Speed field or speedPercent 0, even though the base may already have
		/// started the ability.
		/// </summary>
		public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
		{
		    if (base.ApplyToModifier(ref modifier, damageModifier))
		    {
		        ModifierComponent modComp =
		            ((com.fenbenix.td.entities.IGameEntity) parentComponent.parentAffect.Destination).
		                LookupComponentByType<ModifierComponent>();
		        if (null != modComp.currentModifier && modComp.currentModifier.HasModifierField(ModifierFieldTypes.Speed))
		        {
		            float baseSpeed = modComp.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).defaultValue;
		            if (settings.speedPercent != 0)
		            {
		                // The amount is stored so that UnapplyFromModifier later reports the same
		                // bonus, even if the target's default speed has changed since.
		                _abilitySpeed = baseSpeed *settings.speedPercent*0.01f;
		                if (modifier.HasModifierField(ModifierFieldTypes.Speed))
		                {
		                    // Adds to an existing Speed field instead of inserting a second entry
		                    // under the same key.
		                    modifier.fields[ModifierFieldTypes.Speed].modValue += _abilitySpeed;
		                }
		                else
		                {
		                    ModifierField speed = new ModifierField();

		                    speed.isApplyToDefault = false;
		                    speed.valueType.type = ModifierValueTypes.isRealValue;
		                    speed.modType = ModifierFieldTypes.Speed;
		                    speed.modValue = _abilitySpeed;
		                    speed.applyType = ModifierApplyTypes.Additive;
		                    modifier.fields.Add(speed.modType, speed);
		                }

		                return true;
		            }

		        }
		    }
		    return false;
		}

	    /// <summary>
	    /// Accepts every replacement, null included, and skips the base restart of timers, ticks
	    /// and FX.
	    /// </summary>
	    public override bool ReplaceAbility(IAbility replacedAbility)
		{
		    return true;
		}

		public override bool UnapplyFromModifier(ref Modifier modifier)
		{
			if (base.UnapplyFromModifier(ref modifier))
			{
				if (settings.speedPercent != 0)
				{
					if (modifier.HasModifierField(ModifierFieldTypes.Speed))
					{
						// Unapply adds the bonus to the Speed already collected for removal.
						modifier.fields[ModifierFieldTypes.Speed].modValue += _abilitySpeed;
					}
					else
					{
						ModifierField speed = new ModifierField();

						speed.isApplyToDefault = false;
						speed.valueType.type = ModifierValueTypes.isRealValue;
						speed.modType = ModifierFieldTypes.Speed;
						speed.modValue = _abilitySpeed;
						// Unlike the apply path, the new field also carries the bonus as its
						// defaultValue.
						speed.defaultValue = _abilitySpeed;
						speed.applyType = ModifierApplyTypes.Additive;
						modifier.fields.Add(speed.modType, speed);
					}
				}

				return true;
			}
			return false;
		}
	}

}
