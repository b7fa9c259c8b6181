/*
 * Works as a one-shot mine. ApplyToModifier swaps the parent's Splash ability for a pooled
 * AbilitySplash with cloned settings and moves the incoming modifier into _splashModifier, so it
 * must run before any trigger. Start creates a trigger collider of settings.radius on the parent
 * affect, with extra arguments 60 and a vertical offset of 50. The first qualifying enemy to enter
 * receives a new affect carrying the splash ability and payload plus a camera shake. After that
 * the mine deactivates and ignores further triggers.
 */
using System.Collections.Generic;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;
using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityMine : Ability
    {
        BaseEnemyEntity _enemyToAffect;
        Modifier _splashModifier;
        AbilitySplash _splashAbility;
        public AbilityMine()
        {
        }

        public AbilityMine(AbilitySettingsSL settings) : base(settings)
        {
        }

        /// <summary>
        /// The display value is the fixed healthReal times _visualDamageCoef, independent of the
        /// modifier.
        /// </summary>
        public override float GetAbilityFirstValue(Modifier modifier)
        {
            return (settings.healthReal * _visualDamageCoef);
        }

        public override void Reset()
        {
            base.Reset();
            // Forgets the last target so that a pooled mine starts unarmed against anyone.
            _enemyToAffect = null;
        }

        public override void Start()
        {
            base.Start();
            _enemyToAffect = null;
            if (null != parentComponent && null != parentComponent.parentAffect)
            {
                if (parentComponent.parentAffect.info.gameObject && settings.radius > 0f)
                {
                    parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, this, 60, new Vector3(0, 50, 0));
                }
            }
        }

        /// <summary>
        /// Requires the parent component to hold a Splash ability, whose settings are read and
        /// cloned directly. That ability is then removed from the parent, so only the detonation
        /// affect carries it.
        /// </summary>
        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                var clonedSettings = parentComponent.GetAnyAbilityWithType(AbilityTypes.Splash).settings.CloneSettings();
                _splashAbility =  GameManager.Instance.AbilityPool.GetFreeObject(x => x.settings.abilityType == clonedSettings.abilityType,
                                                                                                    clonedSettings) as AbilitySplash;
                _splashAbility.settings = clonedSettings;
                parentComponent.RemoveAbilityWithTypes(AbilityTypes.Splash);             
               
                _splashModifier = modifier.DeepCopy();
                // The carrier's own modifier is emptied, so the mine deals nothing by itself; its
                // damage arrives only through the detonation affect.
                modifier.fields.Clear();
                return true;
            }
            return false;
        }

        public void OnTriggerEnter(Collider collider)
        {
            if (Deactivated)
            {
                return;
            }

            BaseEnemyEntity ge = collider.transform.GetComponent<BaseEnemyEntity>();
            
            // An enemy qualifies if it has a moveComponent and the source, taken as a
            // BaseMagicShooter, can shoot its type.
            if (ge != null && null != ge.moveComponent && (parentComponent.parentAffect.Source as BaseMagicShooter).AbleShootToEnemyType(ge))
            {
                _enemyToAffect = ge;
                Affect newAffect = GameManager.Instance.affectsPool.GetFreeObject();
                if (null != newAffect)
                {
                    List<IAbility> newAbilities = new List<IAbility>();
                    newAbilities.Add(_splashAbility);

                    var modF = new ModifierField();
                    modF.modType = ModifierFieldTypes.ShakeCamera;
                    modF.modValue = 1.5f;
                    // A ShakeCamera field of 1.5 is added to the stored payload. The payload
                    // object itself, not a copy, is handed to the new affect.
                    _splashModifier.AddField(modF);

                    newAffect.InitializeAffect(_splashModifier, newAbilities, 1);
                    newAffect.Activate();
                    newAffect.ApplyToEntityBy(_enemyToAffect, parentComponent.parentAffect.Source);
                    // Reached only when an affect was obtained. The Deactivated check at the top
                    // then blocks any later detonation.
                    Deactivate();
                }
            }
        }
    }
}
