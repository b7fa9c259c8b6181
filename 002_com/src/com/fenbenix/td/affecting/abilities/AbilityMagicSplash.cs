/*
 * Turns one hit into an area effect. ApplyToModifier keeps a copy of the incoming modifier as the
 * splash payload. Start sizes a trigger collider on the parent affect to settings.radius, and
 * OnTriggerEnter gives each newly entering enemy its own pooled Affect that carries a copy of that
 * payload. WarmUp first moves the parent component's other abilities into _subAbilities, so that
 * they are cloned onto every splash affect. _enemiesToAffect records which enemies are inside the
 * radius, so an enemy is hit once per entry and can be hit again after it leaves and comes back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;
using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityMagicSplash : Ability
    {
        bool _triggerStayDone;
        Modifier _splashModifier;
        /// <summary>
        /// Abilities taken from the parent component in WarmUp; ApplyOnTarget gives each splash
        /// affect fresh pooled copies of them with cloned settings.
        /// </summary>
        private List<IAbility> _subAbilities;
        /// <summary>
        /// Enemies currently inside the trigger radius: added on enter, removed on exit. A listed
        /// enemy is not struck again until it has left.
        /// </summary>
        List<BaseEnemyEntity> _enemiesToAffect;
        public AbilityMagicSplash()
        {
            // Makes sure the list exists before any trigger callback touches it.
            if (_enemiesToAffect == null)
                _enemiesToAffect = new List<BaseEnemyEntity>();
            else
                _enemiesToAffect.Clear();
        }

        public AbilityMagicSplash(AbilitySettingsSL settings) : base(settings)
        {
            if (_enemiesToAffect == null)
                _enemiesToAffect = new List<BaseEnemyEntity>();
            else
                _enemiesToAffect.Clear();
        }

        /// <summary>
        /// Display value of the splash damage. It is the modifier's Health modValue, scaled by
        /// healthPercent/100 (or left unscaled when healthPercent is 0), times _visualDamageCoef.
        /// Example: modValue -40, healthPercent 50 and coefficient 1 give -20. With no modifier it
        /// falls back to healthPercent times the coefficient.
        /// </summary>
        public override float GetAbilityFirstValue(Modifier modifier)
        {
            if (null != modifier)
            {
                float reValue = modifier.GetFieldByType(ModifierFieldTypes.Health).modValue;
                reValue *= (((settings.healthPercent) != 0) ? settings.healthPercent/100f : 1)* _visualDamageCoef;                   
                return reValue;
            }
            return (settings.healthPercent * _visualDamageCoef);
        }

        /// <summary>
        /// The second display value is the configured duration in seconds.
        /// </summary>
        public override float GetAbilitySecondValue(Modifier modifier)
        {
            return settings.durationSeconds;
        }

        /// <summary>
        /// Empties both lists so that a pooled instance does not carry enemies or sub-abilities
        /// over from its previous use.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            if (_enemiesToAffect == null)
                _enemiesToAffect = new List<BaseEnemyEntity>();
            else
                _enemiesToAffect.Clear();

            if (_subAbilities == null)
                _subAbilities = new List<IAbility>();
            else
                _subAbilities.Clear();
        }
        
        public override void WarmUp()
        {
            // This only runs when the parent holds more than this ability. The others (every type
            // but this one) are cloned into _subAbilities and discarded from the parent, so they
            // reach targets through the splash affects instead.
            if (null != this.parentComponent.abilities && this.parentComponent.abilities.Count > 1)
            {
                _subAbilities = this.parentComponent.CloneExcludeType(AbilityType);
                if (_subAbilities != null)
                {
                    foreach (IAbility ab in _subAbilities)
                    {
                        this.parentComponent.DiscardAbility(ab.AbilityType);
                    }
                }
            }
            // base.WarmUp is called only after the other abilities have been discarded from the
            // parent.
            base.WarmUp();
        }

        public override void Start()
        {
            base.Start();

            if (null != parentComponent && null != parentComponent.parentAffect)
            {
                // The collider is created only when the affect has a game object and a positive
                // radius; without it no trigger events reach this ability.
                if (parentComponent.parentAffect.info.gameObject && settings.radius > 0f)
                {
                    parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, this);
                }
            }
        }

        /// <summary>
        /// Returns true only if the base accepts the modifier and both healthPercent and radius are
        /// non-zero or positive. On a false return after base acceptance, _splashModifier has still
        /// been overwritten with the copy.
        /// </summary>
        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                // The payload for every splash target is a deep copy of the incoming modifier,
                // taken before any change below.
                _splashModifier = modifier.DeepCopy();

                if (settings.healthPercent != 0 && settings.radius > 0)
                {
                    if (modifier.HasModifierField(ModifierFieldTypes.Health) || null != _splashModifier)
                    {
                        // When no copy was obtained, a payload is built by hand: a single
                        // real-valued Health field of minus healthPercent percent of the incoming
                        // Health default. Example: default 200 and healthPercent 25 give
                        // -(200*25)*0.01 = -50.
                        if (null == _splashModifier)
                        {
                            ModifierField hField = modifier.GetFieldByType(ModifierFieldTypes.Health);
                            Modifier splashModifier = new Modifier();
                            ModifierField newHealField = new ModifierField();
                            newHealField.isApplyToDefault = false;
                            newHealField.valueType.type = ModifierValueTypes.isRealValue;
                            newHealField.modType = ModifierFieldTypes.Health;
                            newHealField.modValue = -(modifier.fields[ModifierFieldTypes.Health].defaultValue * settings.healthPercent) * 0.01f;
                            newHealField.defaultValue = newHealField.modValue;
                            newHealField.applyType = hField.applyType;
                            splashModifier.AddField(newHealField);
                            _splashModifier = splashModifier;
                            // The carrier's own modifier is then either swapped for the
                            // ShakeCamera-excluding copy or emptied, because its damage now
                            // travels in the payload.
                            if (modifier.HasModifierField(ModifierFieldTypes.ShakeCamera))
                                modifier = modifier.DeepCopyExcludeType(ModifierFieldTypes.ShakeCamera);
                            else
                                modifier.fields.Clear();
                            if (null != damageModifier)
                            {
                                // The extra damage modifier is merged into the payload through
                                // Modifier's + operator.
                                _splashModifier += damageModifier;
                            }
                        }   
                    }
                    return true;
                }
            }
            return false;
        }

        IEnumerator AffectOthersCoroutine(GameEntity gameEntity)
        {
            yield return null;
            if(gameEntity == null)
                foreach (GameEntity ge in _enemiesToAffect)
                {
                    ApplyOnTarget(ge as BaseEnemyEntity);
                }
            else
            {
                ApplyOnTarget(gameEntity as BaseEnemyEntity);
                yield break;
            }
        }

        public override bool ReplaceAbility(IAbility replacedAbility)
        {
            return false;
        }

        /// <summary>
        /// Hits an enemy at once on its first entry. The Contains check stops an enemy that is
        /// still inside from being hit twice.
        /// </summary>
        public void OnTriggerEnter(Collider collider)
        {
            BaseEnemyEntity ge = collider.transform.GetComponent<BaseEnemyEntity>();
            
            if (ge != null && !_enemiesToAffect.Contains(ge))
            {
                _enemiesToAffect.Add(ge);
                ApplyOnTarget(ge);
                return;
            }
        }

        public void OnTriggerExit(Collider collider)
        {
            BaseEnemyEntity ge = collider.transform.GetComponent<BaseEnemyEntity>();
            if (ge!=null && _enemiesToAffect.Contains(ge))
                _enemiesToAffect.Remove(ge);
        }

        /// <summary>
        /// Skips null, dead or inactive targets. It also skips targets whose enemyBitFlag is not
        /// set in the shooter's EnemyBitFlags. The shooter is the parent affect's Source when that
        /// is a BaseShooter; otherwise it is a BaseMagicShooter, found either directly as Source or
        /// as the Source of a Source affect.
        /// </summary>
        void ApplyOnTarget(BaseEnemyEntity target)
        {
            if (target == null)
                return;
            if (target.isAlive && target.isActive)
            {

                    BaseShooter bshootef = parentComponent.parentAffect.Source as BaseShooter;
                    BaseMagicShooter bmshootef = null;

                    if(null == bshootef)
                    {
                        if(parentComponent.parentAffect.Source is Affect)  bmshootef = (parentComponent.parentAffect.Source as Affect).Source as BaseMagicShooter;  
                        else  bmshootef = parentComponent.parentAffect.Source as BaseMagicShooter;  
                    }

                    // When neither kind of shooter is found, no flag filter applies and the target
                    // is hit.
                    if (null != bshootef && !FlagsHelper.IsSet(bshootef.EnemyBitFlags, target.enemyBitFlag))
                        return;
                    if (null != bmshootef && !FlagsHelper.IsSet(bmshootef.EnemyBitFlags, target.enemyBitFlag))
                        return;



                // If the pool hands back no affect, this target is not hit.
                Affect newAffect = GameManager.Instance.affectsPool.GetFreeObject();
                if (null != newAffect)
                {
                    List<IAbility> newAbilities = new List<IAbility>();
                    if (_subAbilities != null)
                    {

                        // Each sub-ability becomes a pooled instance of the same type with its own
                        // freshly cloned settings, so splash affects do not hold the settings
                        // objects stored in _subAbilities.
                        foreach (Ability ab in _subAbilities)
                        {
                            var ability = ab;
                            IAbility res = GameManager.Instance.AbilityPool.GetFreeObject(x => x.settings.abilityType == ability.settings.abilityType,
                                ability.settings.CloneSettings());
                            res.settings = ability.settings.CloneSettings();
                            newAbilities.Add(res);
                        }
                    }
                    // Each target receives its own deep copy of the payload, applied on behalf of
                    // parentComponent.Owner.
                    newAffect.InitializeAffect(_splashModifier.DeepCopy(), newAbilities, 1);
                    newAffect.Activate();
                    newAffect.ApplyToEntityBy(target, parentComponent.Owner);
                }
            }
        }
    }
}
