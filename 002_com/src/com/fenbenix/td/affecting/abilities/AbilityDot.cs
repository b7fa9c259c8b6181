/*
 * Damage-over-time ability. When applied, it folds settings.healthReal into the Health field of
 * the modifier being built, adding to an existing field or creating a new additive real-value
 * field. It also supplies the total amount, the total duration and a DPS figure for display.
 * Removal only forwards to the base class.
 */
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting;

namespace com.fenbenix.td.affecting.abilities
{
    /*
     * Ability DamageOverTime
     */
    public class AbilityDot : Ability
    {
        private List<Color> defaultColors = null;
        private List<Color> defaultEmission = null;

        public AbilityDot()
        {
        }

        public AbilityDot(AbilitySettingsSL settings)
            : base(settings)
        { }

        public override float GetAbilityFirstValue(Modifier modifier)
        {
            // The total shown for the effect is per-tick amount × _visualDamageCoef × tick count;
            // for example 5 × 1 × 4 = 20.
            return settings.healthReal * _visualDamageCoef * settings.tickCount;
        }
        public override float GetAbilitySecondValue(Modifier modifier)
        {
            // The total duration is tickDuration × tickCount; for example 0.5 s × 4 ticks = 2 s.
            return (settings.tickDuration * settings.tickCount);
        }
        public override float GetAbilityDPS(Modifier modifier)
        {
            float frat = modifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue;

            // DPS is the per-application total multiplied by the modifier's FireRate. For example
            // 5 × 4 × 2 = 40. Unlike the first value, _visualDamageCoef is not applied.
            return ((settings.healthReal * settings.tickCount) * frat);
        }
        public override bool ApplyToModifier(ref com.fenbenix.td.affecting.modifiers.Modifier modifier, com.fenbenix.td.affecting.modifiers.Modifier damageModifier)
        {
            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                // A zero healthReal leaves the modifier untouched but still reports success.
                if (settings.healthReal != 0.0f)
                {
                    if (modifier.HasModifierField(ModifierFieldTypes.Health) == true)
                    {
                        // An existing Health field accumulates, so repeated applications stack
                        // additively.
                        modifier.fields[ModifierFieldTypes.Health].modValue += settings.healthReal;
                    }
                    else
                    {
                        ModifierField f = new ModifierField();
                        f.isApplyToDefault = false;
                        f.valueType.type = ModifierValueTypes.isRealValue;
                        f.modType = ModifierFieldTypes.Health;
                        f.modValue = settings.healthReal;
                        // Default equals the applied amount, so the new field starts out as its
                        // own baseline.
                        f.defaultValue = settings.healthReal;
                        f.applyType = ModifierApplyTypes.Additive;
                        modifier.fields.Add(f.modType, f);
                        if (damageModifier != null)
                        {
                            // damageModifier is merged only when the Health field was newly
                            // created. The result of the + operator replaces the caller's modifier
                            // through ref.
                            modifier = modifier + damageModifier;
                        }
                    }
                }
                return true;
            }
            return false;
        }
        public override bool UnapplyFromModifier(ref com.fenbenix.td.affecting.modifiers.Modifier modifier)
        {
            if (base.UnapplyFromModifier(ref modifier))
            {
                return true;
            }
            return false;
        }
    }
}
