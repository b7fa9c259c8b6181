/*
 * Adds settings.healthReal to Health whenever a modifier passes through this ability. The amount
 * is merged into the modifier's own Health field when it has one; otherwise it is applied to the
 * destination entity as a separate additive Health modifier.
 */
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityRegenerator : Ability
    {
        public AbilityRegenerator()
        {
        }

        public AbilityRegenerator(AbilitySettingsSL settings) : base(settings)
        {
        }

        /// <summary>
        /// Returns false, leaving the modifier untouched, when the base rejects it or healthReal is
        /// 0. Example: an incoming Health modValue of -30 with healthReal 10 becomes -20.
        /// </summary>
        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            if (base.ApplyToModifier(ref modifier, damageModifier) && settings.healthReal != 0)
            {
                if (!modifier.HasModifierField(ModifierFieldTypes.Health))
                {
                    Modifier healModifier = new Modifier();
                    ModifierField newHealField = new ModifierField();
                    newHealField.isApplyToDefault = false;
                    newHealField.valueType.type = ModifierValueTypes.isRealValue;
                    newHealField.modType = ModifierFieldTypes.Health;
                    newHealField.modValue = settings.healthReal;
                    newHealField.defaultValue = newHealField.modValue;
                    newHealField.applyType = ModifierApplyTypes.Additive;
                    healModifier.AddField(newHealField);

                    // Applied straight to the destination, so the heal takes effect even though
                    // the incoming modifier has no Health field to carry it.
                    parentComponent.parentAffect.Destination.modifierComponent.ApplyModifier(healModifier, false);
                }
                else
                {
                     modifier.fields[ModifierFieldTypes.Health].modValue += settings.healthReal;
                }
                return true;
            }
            return false;
        }

    }
}
