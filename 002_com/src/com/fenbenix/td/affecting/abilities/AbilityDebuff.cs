/*
 * Amplifies damage taken by an enemy that holds it. ApplyToModifier enlarges a negative Health
 * value by healthPercent percent while the duration is nonzero. Update pings up every frame, and
 * replacing another ability always succeeds and leaves this one working.
 */
namespace com.fenbenix.td.affecting.abilities
{
    using com.fenbenix.td.affecting.abilities;
    using com.fenbenix.td.core;
    using com.fenbenix.td.affecting.modifiers;

    /// <summary>
    /// <c>AbilityDebuff</c> class defines ability that can
    /// debuff the receiver of the holder's damage
    /// </summary>
    public class AbilityDebuff : Ability
    {
        public AbilityDebuff() { }

        public AbilityDebuff(AbilitySettingsSL settings)
            : base(settings)
        {}

        public override float GetAbilityFirstValue(Modifier modifier)
        {
            return settings.healthPercent;
        }
        
        public override float GetAbilitySecondValue(Modifier modifier)
        {
            return settings.durationSeconds;
        }
        
        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            // change damage coming to
            if (base.ApplyToModifier(ref modifier, damageModifier)
                    && settings.healthPercent > 0
                    && settings.durationSeconds != 0
                    && modifier.HasModifierField(ModifierFieldTypes.Health))
            {
                if (modifier.fields[ModifierFieldTypes.Health].modValue < 0)
                {
                    // Example: Health -50 with healthPercent 20 adds -50 * 20 / 100 = -10, giving
                    // -60. A non-negative Health passes through unchanged, but the method still
                    // returns true.
                    modifier.fields[ModifierFieldTypes.Health].modValue += modifier.fields[ModifierFieldTypes.Health].modValue * settings.healthPercent / 100;
                }

                return true;
            }

            return false;
        }
        
        public override void Update()
        {
            base.Update();
            // Pings up on every frame, after the base update has run.
            PingUp(true);
        }

        /// <summary>
        /// Replaces some compatible ability currently affecting entity
        /// </summary>
        /// <param name="replacedAbility"><c>Ability</c> to be replaced</param>
        /// <returns>TRUE if ability replaced successfully</returns>
        public override bool ReplaceAbility(IAbility replacedAbility)
        {
            // The base result is ignored: whatever the base did, the replaced flag is cleared,
            // working is forced on and the ability is pinged.
            base.ReplaceAbility(replacedAbility);

            _wasReplaced = false;
            _isWorking = true;
            PingUp(true);

            return true;
        }
    }
}
