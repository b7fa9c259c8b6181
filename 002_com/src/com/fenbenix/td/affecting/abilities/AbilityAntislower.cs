/*
 * Builds an ability whose settings constructor adds slowdown, stun and knockback to the types
 * blocked on apply. When its effect visuals are added, it also recolors the affected enemy's
 * material.
 */
namespace com.fenbenix.td.affecting.abilities
{
    using UnityEngine;
    using com.fenbenix.td.affecting.modifiers;
    using com.fenbenix.td.core;
    using com.fenbenix.td.affecting.abilities;
    using FlagsHelper=com.fenbenix.td.utils.FlagsHelper;

    /// <summary>
    /// <c>AbilityAntislower</c> class defines antislower by some criteria
    /// and removes all competing abilities currently affecting enemy
    /// </summary>
    public class AbilityAntislower : Ability
    {
        public AbilityAntislower() { }

        public AbilityAntislower(AbilitySettingsSL settings)
            : base(settings)
        {
            // Unknown is cleared before the three blocked types are set, so the mask ends up
            // holding those three plus whatever other flags the base constructor left.
            _blockAbilitiesOnApply = FlagsHelper.Unset(_blockAbilitiesOnApply, AbilityTypes.Unknown);
            _blockAbilitiesOnApply = FlagsHelper.Set(_blockAbilitiesOnApply, AbilityTypes.Slowdown);
            _blockAbilitiesOnApply = FlagsHelper.Set(_blockAbilitiesOnApply, AbilityTypes.Stun);
            _blockAbilitiesOnApply = FlagsHelper.Set(_blockAbilitiesOnApply, AbilityTypes.Knockback);
        }

        protected override void AddAbilityFX()
        {
            base.AddAbilityFX();

            // Only enemy destinations are recolored; for any other destination the cast gives null
            // and both SetColor calls are skipped.
            BaseEnemyEntity enemy = parentComponent.parentAffect.Destination as BaseEnemyEntity;
            if (null != enemy)
            {
                enemy.info.renderer.material.SetColor("_Emission", Color.black);
                enemy.info.renderer.material.SetColor("_Color", Color.white);
            }
        }
    }
}
