/*
 * Counts how often the listed ability types start on the owner entity, and once any one type
 * reaches settings.stepCount it blocks all listed types for settings.tickSize seconds. Start
 * subscribes AbilityStartOnAffectHandler to the destination entity's onAbilityOnAffectStart event.
 * The handler raises the per-type counter, and at the limit it enters timeout, sets a block flag
 * for every counted type and unsubscribes itself. Update then adds up frame time, and after
 * tickSize it clears those flags, zeroes the counters and subscribes again. The handler and Update
 * share _abilitiesCounter, _isTimeout and _timeoutTimer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities;
using com.fenbenix.td.affecting;
using FlagsHelper=com.fenbenix.td.utils.FlagsHelper;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityDeminishing : Ability
    {
        // Счетчик использования способностей 
        protected Dictionary<AbilityTypes, int> _abilitiesCounter;

        protected GameEntity _ownerEntity;          // Ссылка на обладаетля способности


        protected bool _isTimeout;                  // Если TRUE - то в таймауте.
        protected float _timeoutTimer;              // Таймер таймаута.

        public AbilityDeminishing(): base()
        {
        }

        /// <summary>
        /// Seeds a zero entry for each type in settings.abilitiesList; these keys decide both which
        /// starts are counted and which types get blocked. A type listed twice makes Dictionary.Add
        /// throw.
        /// </summary>
        public AbilityDeminishing(AbilitySettingsSL settings) : base(settings)
        {
            _abilitiesCounter = new Dictionary<AbilityTypes, int>();
            foreach (AbilityTypes t in settings.abilitiesList)
            {
                _abilitiesCounter.Add(t, 0);
            }
        }

        /// <summary>
        /// Neither value reads the modifier: the first is the tick duration, the second the step
        /// limit.
        /// </summary>
        public override float GetAbilityFirstValue(Modifier modifier)
        {
            return settings.tickDuration;
        }
        public override float GetAbilitySecondValue(Modifier modifier)
        {
            return settings.stepCount;
        }

        public override void Start()
        {
            // Subscribes only before the first start and only when the affect's destination is a
            // GameEntity, so only ability starts on the entity that carries this affect are
            // counted.
            if (!_wasStarted && parentComponent != null && parentComponent.parentAffect != null && parentComponent.parentAffect.Destination != null)
            {
                _ownerEntity = parentComponent.parentAffect.Destination as GameEntity;
                if (_ownerEntity != null)
                {
                    _ownerEntity.onAbilityOnAffectStart += new EventHandler(AbilityStartOnAffectHandler);
                }
            }
            base.Start();
        }

        public override void Update()
        {
            base.Update();
            // The timer advances only on frames where the ability is working, so paused time does
            // not count toward the timeout.
            if (IsWorking && _isTimeout)
            {
                _timeoutTimer += Time.deltaTime;       // Идет "таймаут" выключения.
                if (_timeoutTimer >= settings.tickSize)    // Выход из таймаута.
                {
                    // Flags are cleared while the keys still exist, because the Clear below
                    // removes the keys this loop reads.
                    foreach (AbilityTypes type in _abilitiesCounter.Keys)
                    {
                        _blockAbilitiesOnApply = FlagsHelper.Unset(_blockAbilitiesOnApply, type);
                    }

                    _abilitiesCounter.Clear();
                    foreach (AbilityTypes t in settings.abilitiesList)
                    {
                        _abilitiesCounter.Add(t, 0);
                    }
                    _isTimeout = false;
                    if (_ownerEntity != null)
                    {
                        // Subscribing with a new delegate instance still pairs with the earlier
                        // removal, because delegates with the same target and method compare
                        // equal.
                        _ownerEntity.onAbilityOnAffectStart += new EventHandler(AbilityStartOnAffectHandler);
                    }
                }
            }
        }

        protected void AbilityStartOnAffectHandler(object sender, EventArgs e)
        {
            // Events whose sender is not an IAbility, or whose type is not in the list, are
            // ignored.
            IAbility ability = sender as IAbility;

            if (ability != null && _abilitiesCounter.ContainsKey(ability.AbilityType))
            {
                // Увеличиваем счетчик на 1.

                if (!_isTimeout)
                {
                    _abilitiesCounter[ability.AbilityType]++;
                    // Each type keeps its own count. With stepCount 3, two Stun starts and one
                    // Slowdown start do not trigger timeout, but a third Stun start does.
                    if (_abilitiesCounter[ability.AbilityType] >= settings.stepCount) // Если дошли до лимита.
                    {
                        // Выставление таймаута и блокировка способностей.
                        _isTimeout = true;
                        _timeoutTimer = 0f;

                        foreach (AbilityTypes type in _abilitiesCounter.Keys)
                        {
                            _blockAbilitiesOnApply = FlagsHelper.Set(_blockAbilitiesOnApply, type);
                        }

                        // Unknown is cleared after the loop, so it stays unblocked even when it
                        // appears in abilitiesList.
                        _blockAbilitiesOnApply = FlagsHelper.Unset(_blockAbilitiesOnApply, AbilityTypes.Unknown);

                        if (_ownerEntity != null)
                        {
                            _ownerEntity.onAbilityOnAffectStart -= new EventHandler(AbilityStartOnAffectHandler);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only the counters are rebuilt here; _isTimeout, _timeoutTimer, the block flags and the
        /// event subscription keep their current state.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _abilitiesCounter.Clear();
            foreach (AbilityTypes t in settings.abilitiesList)
            {
                _abilitiesCounter.Add(t, 0);
            }
        }
    }
}
