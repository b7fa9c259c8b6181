/*
 * Reduces incoming damage for enemies that hold it: ApplyToModifier shrinks a negative Health
 * value by healthPercent percent, and Start makes the ability wait for a ping up.
 */
namespace com.fenbenix.td.affecting.abilities
{
    using UnityEngine;
    using com.fenbenix.td.core;
    using com.fenbenix.td.affecting.modifiers;
    using com.fenbenix.td.affecting.abilities;

    /// <summary>
    /// <c>AbilityBuff</c> class describes buff ability that
    /// boosts some parameteres (the only health supports currently)
    /// of enemies that holds it
    /// </summary>
    public class AbilityBuff : Ability
    {
        public AbilityBuff() { }

        public AbilityBuff(AbilitySettingsSL settings)
            : base(settings)
        { }

        public override float GetAbilityFirstValue(Modifier modifier)
        {
            return settings.healthPercent;
        }

        public override void Start()
        {
            base.Start();

            WaitForPingUp = true;
        }

        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            // change damage given
            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                if (modifier.HasModifierField(ModifierFieldTypes.Health) 
                        && modifier.fields[ModifierFieldTypes.Health].modValue < 0
                        && settings.healthPercent != 0)
                {
                    // Example: Health -50 and healthPercent 20 give damageGiven -10, so the value
                    // becomes -50 + 10 = -40. Positive Health or a zero percent leaves the
                    // modifier untouched and returns false.
                    float damageGiven = modifier.fields[ModifierFieldTypes.Health].modValue * settings.healthPercent * 0.01f;
                    modifier.fields[ModifierFieldTypes.Health].modValue += Mathf.Abs(damageGiven);
                    return true;
                }
            }
            
            return false;
        }

        public override bool ReplaceAbility(IAbility replacedAbility)
        {
            bool retVal = base.ReplaceAbility(replacedAbility);
            // Clears the replaced flag after the base replacement runs, while still returning the
            // base result to the caller.
            _wasReplaced = false;
            return retVal;
        }
    }
}
