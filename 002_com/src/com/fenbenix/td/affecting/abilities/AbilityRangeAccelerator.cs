/*
 * Speeds up path-walking enemies while they are within settings.radius of the parent affect. On
 * entry, each qualifying enemy gets a pooled Affect whose only content is a fresh Accelerator
 * built from this ability's duration, speedPercent and fx. If the enemy already runs an
 * Accelerator, this ability subscribes to its onAffectDeactivated and applies its own Accelerator
 * once that one ends. Leaving the radius, or deactivating this ability, pings down open-ended
 * Accelerators that this owner applied. _enemiesToAffect tracks who is inside, so each enemy is
 * handled once per entry.
 */
using System.Collections.Generic;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityRangeAccelerator : Ability
    {
        /// <summary>
        /// Enemies inside the radius that passed the path-walker and totem checks; cleared on
        /// Deactivate.
        /// </summary>
        List<BaseEnemyEntity> _enemiesToAffect;
        bool _startAffectingSplash;

        public AbilityRangeAccelerator()
        {
            if (_enemiesToAffect == null)
                _enemiesToAffect = new List<BaseEnemyEntity>();
            else
                _enemiesToAffect.Clear();
        }

        public AbilityRangeAccelerator(AbilitySettingsSL settings)
            : base(settings)
        {
            if (_enemiesToAffect == null)
                _enemiesToAffect = new List<BaseEnemyEntity>();
            else
                _enemiesToAffect.Clear();
        }

        public override void Start()
        {
            base.Start();

            if (null != parentComponent && null != parentComponent.parentAffect)
            {
                if (parentComponent.parentAffect.info.gameObject && settings.radius > 0f)
                {
                    parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, this);
                }
            }
        }

        public void OnTriggerEnter(Collider collider)
        {
            // Creates the list if it is missing, so trigger events can arrive before any
            // constructor or reset has set it up.
            if (_enemiesToAffect == null)
                _enemiesToAffect = new List<BaseEnemyEntity>();
            BaseEnemyEntity ge = collider.transform.GetComponent<BaseEnemyEntity>();
            if (ge!= null && !_enemiesToAffect.Contains(ge) && null != ge.moveComponent)
            {
                // Enemies without a MoveByPathComponent, and totems, are ignored and never added
                // to the list.
                if (!(ge.moveComponent is MoveByPathComponent) || ge.isTotem)
                {
                    return;
                }
                _enemiesToAffect.Add(ge);
                // An enemy that already holds a started Accelerator is tracked but not given a
                // second one now.
                Affect aff = ge.GetStartedAffectWithAbilityType(AbilityTypes.Accelerator);
                if (null != aff)
                {
                    var ab = aff.abilityComponent.GetAbilityWithType(AbilityTypes.Accelerator);
                    // The enemy is waited on only if its running Accelerator is open-ended
                    // (negative duration) and not attack-triggered. Otherwise it stays tracked
                    // without a subscription.
                    if ((ab.settings.durationSeconds < 0f
                        && ab.settings.trigger != AbilityTriggers.Attack))
                    {
                        ge.onAffectDeactivated += OnAffectDeactivated;
                    }
                    return;
                }
                if (ge.isAlive && ge.isActive)
                {
                    ApplyOnTarget(ge);
                }

                
            }
        }

        public void OnTriggerExit(Collider collider)
        {
            BaseEnemyEntity ge = collider.transform.GetComponent<BaseEnemyEntity>();
            if (null != ge)
            {
                if (_enemiesToAffect.Contains(ge))
                {
                    _enemiesToAffect.Remove(ge);
                }

                Affect aff = ge.GetStartedAffectWithAbilityType(AbilityTypes.Accelerator);
                // Only Accelerators whose Source is this ability's owner are pinged down on exit,
                // so effects from other sources keep running.
                if (null != aff && aff.Source == parentComponent.Owner)
                {
                    IAbility ab = aff.abilityComponent.GetAbilityWithType(AbilityTypes.Accelerator);
                    if (ab.settings.durationSeconds < 0f && ab.settings.trigger != AbilityTriggers.Attack)
                    {
                        // The ping-down is followed by a direct call to the owning component's
                        // handler with EventArgs.Empty.
                        ab.PingDown(true);
                        ab.parentComponent.AbilityPingDownHandler(ab, System.EventArgs.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// Fires whenever an affect ends on a subscribed enemy. Affects from this owner are
        /// ignored, and the enemy must still be tracked; otherwise the handler unsubscribes and
        /// applies this ability's Accelerator.
        /// </summary>
        void OnAffectDeactivated(object sender, System.EventArgs e)
        {
            Affect aff = sender as Affect;
            if (aff == null) return;
            BaseEnemyEntity enemy = (sender as Affect).Destination as BaseEnemyEntity;
            if (null != aff && null != parentComponent && aff.Source == parentComponent.Owner)
                return;

            if (null != enemy && _enemiesToAffect.Contains(enemy))
            {
                // While another Accelerator is still running, keep waiting for it to end.
                Affect running = enemy.GetStartedAffectWithAbilityType(AbilityTypes.Accelerator);
                if (null != running && running != aff)
                    return;
                enemy.onAffectDeactivated -= OnAffectDeactivated;
                ApplyOnTarget(enemy);
            }
        }

      

        /// <summary>
        /// Before the base deactivation, each live tracked enemy loses any open-ended Accelerator
        /// from this owner. Unlike OnTriggerExit, the trigger type is not checked here. The list is
        /// then cleared.
        /// </summary>
        public override void Deactivate()
        {
            if (_enemiesToAffect != null)
                foreach (var ge in _enemiesToAffect)
                {
                    if (null != ge && ge.isAlive && ge.isActive)
                    {
                        Affect aff = ge.GetStartedAffectWithAbilityType(AbilityTypes.Accelerator);
                        if (aff != null && aff.Source == parentComponent.Owner)
                        {
                            IAbility ab = aff.abilityComponent.GetAbilityWithType(AbilityTypes.Accelerator);
                            if (ab.settings.durationSeconds < 0f)
                            {
                                ab.PingDown(true);
                                ab.parentComponent.AbilityPingDownHandler(ab, System.EventArgs.Empty);
                            }
                        }
                    }
                }
            if(_enemiesToAffect != null) _enemiesToAffect.Clear();
            base.Deactivate();
        }
        /// <summary>
        /// Builds a new settings object on each call rather than reusing this ability's settings,
        /// so each target's Accelerator has its own copy.
        /// </summary>
        void ApplyOnTarget(BaseEnemyEntity ge)
        {
            Affect newAffect = GameManager.Instance.affectsPool.GetFreeObject();
            if (null != newAffect)
            {
                    AbilitySettingsSL clonedSettings;
                    AbilitySL ablSl = new AbilitySL();
                    ablSl.settings = new AbilitySettingsSL();
                    ablSl.settings.abilityType = AbilityTypes.Accelerator;
                    ablSl.settings.durationSeconds = settings.durationSeconds;
                    ablSl.settings.speedPercent = settings.speedPercent;
                    ablSl.settings.fx =settings.fx;
                    clonedSettings = ablSl.settings;
                    AbilityAccelerator acc =  GameManager.Instance.AbilityPool.GetFreeObject(x => x.settings.abilityType == clonedSettings.abilityType,
                                                                                                clonedSettings) as AbilityAccelerator;
                    acc.settings = clonedSettings;
                    // Deactivated is cleared and WaitForPingUp set on the pooled instance before
                    // its affect is activated.
                    acc.Deactivated = false;
                    acc.WaitForPingUp = true;
                    List<IAbility> newAbilities = new List<IAbility>();
                    newAbilities.Add(acc);
                    // The affect carries an empty modifier; the speed change comes only from the
                    // Accelerator ability.
                    newAffect.InitializeAffect(new Modifier(), newAbilities, 1);
                    newAffect.Activate();
                    newAffect.ApplyToEntityBy(ge, parentComponent.Owner);
            }
        }
    }
}
