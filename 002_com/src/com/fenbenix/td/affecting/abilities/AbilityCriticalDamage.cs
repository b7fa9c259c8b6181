namespace com.fenbenix.td.affecting.abilities
{
    using com.fenbenix.td.affecting.modifiers;
    using com.fenbenix.td.core;

    /// <summary>
    /// <c>AbilityCriticalDamage</c> class describes damage-affecting ability that can be
    /// affected by a certain criterion
    /// </summary>
    public class AbilityCriticalDamage : Ability
    {
        public AbilityCriticalDamage() { }

        public AbilityCriticalDamage(AbilitySettingsSL settings)
            : base(settings)
        {
        }
        
        public override float GetAbilityFirstValue(Modifier modifier)
        {
            // The first value is the real damage scaled for display by the visual coefficient.
            return settings.healthReal * _visualDamageCoef;
        }
        
        public override float GetAbilitySecondValue(Modifier modifier)
        {
            return settings.chance * 100f;
        }
        
        public override float GetAbilityMultiplierDPS(Modifier modifier)
        {
            // The expected DPS gain is the extra multiplier weighted by the chance. For example, 200
            // and 0.25 give 0.25.
            return (settings.healthPercent * 0.01f - 1f) * settings.chance;
        }
        
        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            if( base.ApplyToModifier(ref modifier, damageModifier) )
            {
                if (settings.healthPercent != 0 && settings.chance != 0)
                {
                    if (modifier.HasModifierField(ModifierFieldTypes.Health))
                    {
                        // Health is scaled by healthPercent/100, so 200 doubles the hit.
                        modifier.fields[ModifierFieldTypes.Health].modValue = modifier.fields[ModifierFieldTypes.Health].modValue * settings.healthPercent * 0.01f;
                    }

                    // The crit is used up after one hit, and the ability deactivates itself.
                    Deactivate();                    
                    return true;
                }
            }

            // false to load its damage
            return false;
        }
    }
}
