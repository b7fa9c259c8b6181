/*
 * Spreads a hit from one enemy to its neighbours. ApplyToModifier stores a copy of the incoming
 * modifier plus the damage modifier as a template, and the trigger collider set up in Start
 * collects living enemies in range. The first qualifying enemy to enter starts one infection: it
 * takes a fresh affect and a cloned chain ability from the game pools, weakens the template's
 * Health, and applies it to the enemy closest to the current host. Each hop lowers the step count
 * and the duration, and a LineRenderer follows source and destination while working.
 */
namespace com.fenbenix.td.affecting.abilities
{
    using UnityEngine;
    using com.fenbenix.td.core;
    using com.fenbenix.td.affecting.modifiers;
    using System;
    using com.fenbenix.td.affecting.abilities;
    using System.Collections.Generic;


    /// <summary>
    /// <c>AbilityChain</c> class defines damage-affecting ability that can
    /// infect some entities in range with the same effect.
    /// </summary>
    public class AbilityChain : Ability
    {
        /// <summary>
        /// Remaining hops for the next link; set from settings.stepCount and decremented before
        /// each infection.
        /// </summary>
        protected int _stepCounter = 0;
        protected LineRenderer _lineRenderer = null;
        private List<BaseEnemyEntity> _enemiesInRange;
        private BaseEnemyEntity _enemyInfector;
        public BaseEnemyEntity EnemyInfector; 
        /// <summary>
        /// Ensures that only the first qualifying enter after an apply spreads the chain;
        /// ApplyToModifier, Deactivate and Reset clear it.
        /// </summary>
        private bool _startInfecting = false;
        
        public AbilityChain() { }

        public AbilityChain(AbilitySettingsSL settings)
            : base(settings)
        {
            if (null != parentComponent && null != parentComponent.parentAffect)
            {
                if (null == _enemiesInRange)
                {
                    _enemiesInRange = new List<BaseEnemyEntity>();
                }
                else
                {
                    _enemiesInRange.Clear();
                    _enemiesInRange.TrimExcess();
                }
            }
        }
        
        public override float GetAbilityFirstValue(Modifier modifier)
        {
            return settings.healthPercent;
        }
        
        public override float GetAbilitySecondValue(Modifier modifier)
        {
            return settings.stepCount;
        }

        public override float GetAbilityMultiplierDPS(Modifier modifier)
        {
            return 3f;
        }

        protected override void AddAbilityFX()
        {
            base.AddAbilityFX();

            // Point 0 is the host enemy and point 1 the source; Update refreshes both while
            // working.
            _lineRenderer = _abilityFX.GetComponent<LineRenderer>();
            if (null != _lineRenderer)
            {
                _lineRenderer.SetPosition(0, parentComponent.parentAffect.Destination.info.transform.position);
                _lineRenderer.SetPosition(1, parentComponent.parentAffect.Source.info.transform.position);
            }
        }

        public override void Start()
        {
            base.Start();

            if (null != parentComponent && null != parentComponent.parentAffect)
            {
                /// init inner collider or if buff isn't targeted - init global collider
                if (parentComponent.parentAffect.info.gameObject && settings.radius > 0)
                {
                    // Passing this routes trigger events to OnTriggerEnter below.
                    parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, this);
                }
            }
        }

        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            // add damage given
            _defaultModifier = modifier.DeepCopy();
            // The template combines the target's modifier with the damage modifier, and it is
            // captured before the base check whether or not the apply succeeds.
            if (null != damageModifier)
            {
                _defaultModifier += damageModifier;
            }

            _startInfecting = false;

            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                // A successful apply starts a fresh range list for the new hop.
                if (null == _enemiesInRange)
                {
                    _enemiesInRange = new List<BaseEnemyEntity>();
                }
                else
                {
                    _enemiesInRange.Clear();
                    _enemiesInRange.TrimExcess();
                }

                _startInfecting = false;
            }

            // returning false coz we use stop-activate logic
            return false;
        }

        public override void Update()
        {
            base.Update();
            if( IsWorking && null != parentComponent && null != parentComponent.parentAffect && null != _lineRenderer)
            {
                _lineRenderer.SetPosition(0, parentComponent.parentAffect.Destination.info.transform.position);
                _lineRenderer.SetPosition(1, parentComponent.parentAffect.Source.info.transform.position);
            }
        }

        public override void Deactivate()
        {
            base.Deactivate();

            // Deactivate and Reset both empty the range list and the template, so a pooled
            // instance carries neither into its next use.
            if (null == _enemiesInRange)
            {
                _enemiesInRange = new List<BaseEnemyEntity>();
            }
            else
            {
                _enemiesInRange.Clear();
                _enemiesInRange.TrimExcess();
            }

            if (null == _defaultModifier)
            {
                _defaultModifier = new Modifier();
            }
            else
            {
                _defaultModifier.Clear();
            }

            _startInfecting = false;
        }

        public override void Reset()
        {
            base.Reset();
            if (null == _enemiesInRange)
            {
                _enemiesInRange = new List<BaseEnemyEntity>();
            }
            else
            {
                _enemiesInRange.Clear();
                _enemiesInRange.TrimExcess();
            }

            if (null == _defaultModifier)
            {
                _defaultModifier = new Modifier();
            }
            else
            {
                _defaultModifier.Clear();
            }

            _startInfecting = false;
        }

        public void OnTriggerEnter(Collider collider)
        {
            BaseEnemyEntity enemy = collider.transform.GetComponent<BaseEnemyEntity>();
            // Skips dead enemies, portal totems, the current host and source, and enemies already
            // recorded.
            if (null != enemy
                    && enemy.isAlive
                    && !enemy.isPortalTotem
                    && enemy != parentComponent.parentAffect.Destination
                    && enemy != parentComponent.parentAffect.Source
                    && !_enemiesInRange.Contains(enemy))
            {
                // The host enemy becomes the origin for distance checks and the infector passed to
                // ApplyToEntityBy.
                _enemyInfector = parentComponent.parentAffect.Destination as BaseEnemyEntity;
                _enemiesInRange.Add(enemy);
                
                if (!_startInfecting)
                {
                    // Infection starts only while the affect's game object is active.
                    if (parentComponent.parentAffect.info.gameObject.active)
                        InfectOthersCoroutine();
               }
            }
        }

        private void InfectOthersCoroutine()
        {
            _startInfecting = true;
            // Example: stepCount 3 becomes 2 after the decrement, so the new link is cloned with
            // stepCount 2. A stepCount of 0 gives -1, nothing spreads, and the chain ends.
            _stepCounter = settings.stepCount;

            if (--_stepCounter >= 0)
            {
                if (null != _enemiesInRange
                        && _enemiesInRange.Count > 0
                        && null != _enemyInfector)
                {
                    BaseEnemyEntity enemy = FindClosestEnemy(_enemyInfector);

                    if (null != enemy
                        && enemy != _enemyInfector
                        && enemy.isActive
                        && enemy.isAlive)
                        {      
                            Affect affect = GameManager.Instance.affectsPool.GetFreeObject();
                            if (null != affect)
                            {             
                                AbilitySettingsSL newSettings = settings.CloneSettings();
                                // Each hop is 0.1 seconds shorter than the link that spawned it.
                                newSettings.durationSeconds = settings.durationSeconds - 0.1f;
                                newSettings.stepCount = _stepCounter;

                                // The pool lookup matches abilities by type and receives the new
                                // settings; the settings are also assigned directly afterwards.
                                Ability ability = GameManager.Instance.AbilityPool.GetFreeObject(
                                            (Ability ab) => { return ab.settings.abilityType == newSettings.abilityType; },
                                            newSettings
                                        );
                                ability.settings = newSettings;
                                // The new link waits for a ping up before acting.
                                ability.WaitForPingUp = true;
                                List<IAbility> abilities = new List<IAbility>();
                                abilities.Add(ability);
                                ModifierField field = _defaultModifier.GetFieldByType(ModifierFieldTypes.Health);
                                if (null != field)
                                {
                                    // Example: Health -100 with healthPercent 20 becomes -100 -
                                    // (-20) = -80, so each hop deals a smaller share of damage.
                                    field.modValue -= field.modValue * settings.healthPercent * 0.01f;
                                }
                                affect.InitializeAffect(_defaultModifier, abilities, 0);
                                affect.Activate();
                                // The chain start is the original shooter when the source is one;
                                // otherwise it is taken from the previous link, so later hops keep
                                // pointing to that shooter.
                                if (parentComponent.parentAffect.Source is BaseShooter)
                                {
                                    affect.chainStart = (BaseShooter)parentComponent.parentAffect.Source;
                                }
                                else
                                {
                                    affect.chainStart = parentComponent.parentAffect.chainStart;
                                }
                                // Color and speed are copied, so the next enemy's color animation
                                // matches this link.
                                affect.AffectColor = parentComponent.parentAffect.AffectColor;
                                affect.AffectSpeed = parentComponent.parentAffect.AffectSpeed;

                                enemy.colorAnimatorComponent.RunColorAnimation(affect.AffectColor, affect.AffectSpeed);

                                // The current host is passed as the infector of the new affect.
                                affect.ApplyToEntityBy(enemy, _enemyInfector);                                
                        }
                    }
                }
            }
        }

        private BaseEnemyEntity FindClosestEnemy(BaseEnemyEntity fromEnemy)
        {
            if (null == fromEnemy
                || null == _enemiesInRange)
            {
                return null;
            }
            float currentDistance = float.MaxValue;
            BaseEnemyEntity closest = null;
            for(int i = 0; i < _enemiesInRange.Count; i++)
            {
                // Only alive, active enemies count, and because of the <= comparison a later enemy
                // at equal distance wins. Returns null when none qualify.
                if( _enemiesInRange[i].isAlive && _enemiesInRange[i].isActive)
                {
                    float dist = Vector3.Distance(fromEnemy.info.transform.position, _enemiesInRange[i].info.transform.position);
                    if (dist <= currentDistance)
                    {
                        currentDistance = dist;
                        closest = _enemiesInRange[i];
                    }
                }
            }
            return closest;
        }
    }
}
