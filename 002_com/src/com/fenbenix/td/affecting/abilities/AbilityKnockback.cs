/*
 * Knockback ability. When it is applied with a nonzero chance and a positive duration, it stores
 * the destination's combined speed in _abilitySpeed and forces a Replacive Speed field of -1 into
 * the modifier being built. UnapplyFromModifier writes _abilitySpeed back as a Replacive Speed
 * field. The constructor shapes the block set so that Accelerator, Slowdown, Stun and Teleporter
 * are blocked on apply. The chance is only compared with zero here.
 */
using UnityEngine;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities;
using com.fenbenix.td.affecting;
using FlagsHelper=com.fenbenix.td.utils.FlagsHelper;

namespace com.fenbenix.td.affecting.abilities
{
    /*
     * Ability Knockback
     */
    public class AbilityKnockback : Ability
    {
        private float _abilitySpeed;

        public AbilityKnockback()
        { }

        public AbilityKnockback(AbilitySettingsSL settings) : base(settings)
        {
            _blockAbilitiesOnApply = FlagsHelper.Unset(_blockAbilitiesOnApply, AbilityTypes.Unknown);  // Блокировка всех однотипных способностей.
            // These four types are added after Unknown has been cleared, so the block set holds
            // them plus whatever the base constructor set, minus Unknown.
            _blockAbilitiesOnApply = FlagsHelper.Set(_blockAbilitiesOnApply, AbilityTypes.Accelerator);
            _blockAbilitiesOnApply = FlagsHelper.Set(_blockAbilitiesOnApply, AbilityTypes.Slowdown);
            _blockAbilitiesOnApply = FlagsHelper.Set(_blockAbilitiesOnApply, AbilityTypes.Stun);
            _blockAbilitiesOnApply = FlagsHelper.Set(_blockAbilitiesOnApply, AbilityTypes.Teleporter);
        }

        /// <summary>
        /// Read-only access to the speed saved on the last successful apply.
        /// </summary>
        public float abilitySpeed
        {
            get { return _abilitySpeed; }
        }

        public override float GetAbilityFirstValue(Modifier modifier)
        {
            // The chance is shown as a percentage, so 0.25 becomes 25.
            return (settings.chance*100);
        }
        public override float GetAbilitySecondValue(Modifier modifier)
        {
            return settings.durationSeconds;
        }

        public override bool ApplyToModifier(ref com.fenbenix.td.affecting.modifiers.Modifier modifier, com.fenbenix.td.affecting.modifiers.Modifier damageModifier)
        {
            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                if (settings.chance != 0.0f)
                {
                    // Speed is read from the destination's own ModifierComponent, not from the
                    // modifier being built.
                    ModifierComponent MC_ = parentComponent.parentAffect.Destination.LookupComponentByType<ModifierComponent>();
                    if (MC_.currentModifier != null)
                    {
                        if (MC_.currentModifier.HasModifierField(ModifierFieldTypes.Speed))
                        {
                            // The saved speed is the current speed plus any Speed in the incoming
                            // modifier. For example, current 3 plus incoming 0.5 stores 3.5.
                            float knockableSpeed = MC_.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;

                            /*Сумма Default Affect и Текущего модификатора*/
                            if (modifier.HasModifierField(ModifierFieldTypes.Speed))
                            {
                                knockableSpeed += modifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
                            }

                            // A zero duration returns false without storing a speed or touching
                            // the modifier.
                            if (settings.durationSeconds > 0.0f)
                            {
                                _abilitySpeed = knockableSpeed;               // record to private field speed, that we took for backupping our speed

                                if (modifier.HasModifierField(ModifierFieldTypes.Speed))
                                {
                                    // An existing Speed field is turned into a Replacive one with
                                    // value -1, replacing rather than adding to the speed.
                                    modifier.fields[ModifierFieldTypes.Speed].applyType = ModifierApplyTypes.Replacive;
                                    modifier.fields[ModifierFieldTypes.Speed].modValue = -1;
                                }
                                else
                                {
                                    // The new field gets no defaultValue here, unlike the field
                                    // built in UnapplyFromModifier.
                                    ModifierField modifierField = new ModifierField();
                                    modifierField.isApplyToDefault = false;
                                    modifierField.valueType.type = ModifierValueTypes.isRealValue;
                                    modifierField.modType = ModifierFieldTypes.Speed;     //choose which field we'll change
                                    modifierField.modValue = -1;
                                    modifierField.applyType = ModifierApplyTypes.Replacive;
                                    modifier.fields.Add(modifierField.modType, modifierField);        // so we have to create speed field
                                }

                                return true;
                            }
                        }
                    }
                }
            }
            // Every path that did not store a speed ends here with false: zero chance, no current
            // modifier, no Speed field or no duration.
            return false;
        }

        /*
	    * Отменить костыли Stop Modifier Flow
	     */
        public override bool UnapplyFromModifier(ref Modifier modifier)
        {
            if (base.UnapplyFromModifier(ref modifier))
            {
                // Unapply does not check durationSeconds. If apply never stored a speed,
                // _abilitySpeed keeps its previous value, which is 0 for a fresh instance.
                if (settings.chance != 0.0f)
                {
                    if (modifier.HasModifierField(ModifierFieldTypes.Speed))
                    {
                        modifier.fields[ModifierFieldTypes.Speed].applyType = ModifierApplyTypes.Replacive;
                        modifier.fields[ModifierFieldTypes.Speed].modValue = _abilitySpeed;    // brings back speed from private backupping field
                    }
                    else
                    {
                        ModifierField modifierField = new ModifierField();
                        modifierField.isApplyToDefault = false;
                        modifierField.valueType.type = ModifierValueTypes.isRealValue;
                        modifierField.modType = ModifierFieldTypes.Speed;     //choose which field we'll change
                        modifierField.modValue = _abilitySpeed;                     // restore speed to visual value
                        // Both value and default are set to the saved speed, so the restored field
                        // starts at that speed as its own baseline.
                        modifierField.defaultValue = _abilitySpeed;
                        modifierField.applyType = ModifierApplyTypes.Replacive;               // so we have to create speed field
                        modifier.fields.Add(modifierField.modType, modifierField);
                    }
                }
                // Reports success once the base unapply succeeds, even when a zero chance leaves
                // the modifier unchanged.
                return true;
            }
            return false;
        }
    }
}
