/*
 * Reveals invisible enemies within a radius of a tower. A trigger collider set up in Start reports
 * enemies entering, staying and leaving, and each tracked enemy gets the Antistealth bit while any
 * Invisible ability on it is pinged down. Tracked enemies live in _enemiesToAffect, which the
 * trigger callbacks, Deactivate and Reset share. Leaving the range or deactivating clears the bit
 * and stops the enemy's Invisible ability. When the owning tower is upgraded, a play-state handler
 * rebuilds the collider with the upgraded radius.
 */
namespace com.fenbenix.td.affecting.abilities
{
    using com.fenbenix.td.affecting.modifiers;
    using com.fenbenix.td.core;
    using UnityEngine;
    using System.Collections.Generic;
    using com.fenbenix.td.utils;
    using System;

    /// <summary>
    /// <c>AbilityAntistealth</c> class defines antistealth by some criteria
    /// and applies Antistealth flag to certain enemies
    /// </summary>
    public class AbilityAntistealth : Ability
    {
        /// <summary>
        /// Enemies currently inside the collider; membership here decides whether stay and exit
        /// events act on an enemy.
        /// </summary>
        private List<BaseEnemyEntity> _enemiesToAffect;
        private BaseEnemyEntity _infectedEnemy;
        /// <summary>
        /// Set in Start only when the destination is a tower. Non-null also means the play-state
        /// handler was subscribed, which Deactivate checks before unsubscribing.
        /// </summary>
        private BaseTowerEntity _parentTower;

        public AbilityAntistealth() { }

        public AbilityAntistealth(AbilitySettingsSL settings)
            : base(settings)
        {
            if (null == _enemiesToAffect)
            {
                _enemiesToAffect = new List<BaseEnemyEntity>();
            }
            else
            {
                _enemiesToAffect.Clear();
                _enemiesToAffect.TrimExcess();
            }

            // Enables stay callbacks, so OnTriggerStay keeps re-applying the effect each time an
            // enemy is reported still inside.
            triggerStay = true;
        }

        public override float GetAbilityFirstValue(Modifier modifier)
        {
            return settings.durationSeconds;
        }

        /// <summary>
        /// Returns the FireRate field of the given modifier when there is one. It falls back to the
        /// settings radius when the modifier is null or lacks that field.
        /// </summary>
        public override float GetAbilitySecondValue(Modifier modifier)
        {
            if (null != modifier && modifier.HasModifierField(ModifierFieldTypes.FireRate))
            {
                return modifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue;
            }
            else
            {
                return settings.radius;
            }
        }

        public override void Reset()
        {
            base.Reset();

            if (null == _enemiesToAffect)
            {
                _enemiesToAffect = new List<BaseEnemyEntity>();
            }
            else
            {
                _enemiesToAffect.Clear();
                _enemiesToAffect.TrimExcess();
            }
        }

        public override void Start()
        {
            base.Start();

            // The cast yields null for non-tower destinations, and then no upgrade notifications
            // are subscribed.
            _parentTower = parentComponent.parentAffect.Destination as BaseTowerEntity;

            if (null != _parentTower)
            {                
                GameManager.Instance.onPlayStateChanged += GamePlayStateHasChanged;
            }

            if (null != parentComponent && null != parentComponent.parentAffect)
            {
                /// init inner collider or if buff isn't targeted - init global collider
                if (parentComponent.parentAffect.info.gameObject && settings.radius > 0)
                {
                    // Passing this as the delegate routes the collider's trigger events to the
                    // OnTrigger methods below; a zero or negative radius sets up no collider.
                    parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, this);
                }
            }
        }

        /// <summary>
        /// Marks entity as antistealth one and unapplies invisible ability if exists
        /// </summary>
        /// <param name="collider">BaseEnemyEntity to mark</param>
        public void OnTriggerEnter(Collider collider)
        {
            BaseEnemyEntity enemyInRange = collider.transform.GetComponent<BaseEnemyEntity>();
            // Repeat enter events for an enemy that is already tracked are ignored. An enemy
            // already carrying the Antistealth bit is tracked but not re-applied here.
            if (null != enemyInRange && !_enemiesToAffect.Contains(enemyInRange))
            {
                _enemiesToAffect.Add(enemyInRange);

                if (!FlagsHelper.IsSet(enemyInRange.enemyBitFlag,EnemyBitFlags.Antistealth))
                    ApplyOnTarget(enemyInRange);
            }
        }

        /// <summary>
        /// Unmarks entity as an antistealth one and unapplies invisible ability if exists
        /// </summary>
        /// <param name="collider">BaseEnemyEntity to unmark</param>
        public void OnTriggerExit(Collider collider)
        {
            BaseEnemyEntity enemyInRange = collider.transform.GetComponent<BaseEnemyEntity>();
            if (null != enemyInRange && _enemiesToAffect.Contains(enemyInRange))
            {
                _enemiesToAffect.Remove(enemyInRange);
                // Clearing the bit and stopping the Invisible ability undo what ApplyOnTarget did.
                enemyInRange.UnsetBitType(EnemyBitFlags.Antistealth);

                Affect enemyAffect = enemyInRange.GetAffectWithAbilityType(AbilityTypes.Invisible);
                if (null != enemyAffect)
                {
                    enemyAffect.abilityComponent.GetAbilityWithType(AbilityTypes.Invisible).Stop();
                }
            }
        }

        public void OnTriggerStay(Collider collider)
        {            
            BaseEnemyEntity enemyInRange = collider.transform.GetComponent<BaseEnemyEntity>();

            // Only enemies recorded by OnTriggerEnter are re-applied, and this repeats on every
            // stay callback while they remain in range.
            if (_enemiesToAffect.Contains(enemyInRange))
            {
                ApplyOnTarget(enemyInRange);
            }
        }

        private void ApplyOnTarget(BaseEnemyEntity enemyInRange)
        {
            // The Invisible ability is pinged down and its parent component notified only while
            // the enemy has the Invisible flag. The Antistealth bit is set in either case.
            if(FlagsHelper.IsSet(enemyInRange.enemyBitFlag,EnemyBitFlags.Invisible))
            {
                Affect enemyAffect = enemyInRange.GetAffectWithAbilityType(AbilityTypes.Invisible);
                if (null != enemyAffect)
                {
                    AbilityInvisible curAbility = enemyAffect.abilityComponent.GetAbilityWithType(AbilityTypes.Invisible) as AbilityInvisible;
                    if (null != curAbility)
                    {
                        curAbility.PingDown(true);
                        curAbility.parentComponent.AbilityPingDownHandler(curAbility, EventArgs.Empty);
                    }
                }       
            }

            enemyInRange.SetBitType(EnemyBitFlags.Antistealth);
        }

        private void GamePlayStateHasChanged(object state, EventArgs e)
        {
            // Reacts only to upgrades of this very tower. The new radius comes from the tower
            // shooter's ability of the same type, not from this instance's settings.
            if (GamePlayStates.UpgradeTower == (GamePlayStates)state)
            {
                UpgradeTowerEventArgs args = e as UpgradeTowerEventArgs;
                if (null != args && null != args.UpgradedTower && _parentTower == args.UpgradedTower)
                {
                    AbilitySettingsSL parentSettings = _parentTower.shooter.abilityComponent.GetAbilityWithType(AbilityType).settings;
                    if (null != parentComponent && null != parentComponent.parentAffect)
                    {
                        /// update global collider or inner if buff isn't targetable
                        if (parentComponent.parentAffect.info.gameObject && parentSettings.radius > 0)
                        {
                            parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(parentSettings.radius, this);
                        }
                    }
                }
            }
        }

        public override void Deactivate()
        {
            if (null != _enemiesToAffect)
            {
                foreach (BaseEnemyEntity enemy in _enemiesToAffect)
                {
                    // Only enemies still marked Antistealth are restored. The list is emptied
                    // afterwards, so a later Start begins with no tracked enemies.
                    if (FlagsHelper.IsSet(enemy.enemyBitFlag,EnemyBitFlags.Antistealth))
                    {
                        enemy.UnsetBitType(EnemyBitFlags.Antistealth);

                        Affect enemyAffect = enemy.GetAffectWithAbilityType(AbilityTypes.Invisible);
                        if (null != enemyAffect)
                        {
                            enemyAffect.abilityComponent.GetAbilityWithType(AbilityTypes.Invisible).Stop();
                        }
                    }
                }
                _enemiesToAffect.Clear();
            }
            if (null != _parentTower)
            {
                // Undoes the subscription that Start made for tower destinations.
                GameManager.Instance.onPlayStateChanged -= GamePlayStateHasChanged;
            }

            base.Deactivate();
        }
    }
}
