/*
 * Healing aura carried by an enemy. Start makes sure the target list exists, adds a trigger
 * collider of settings.radius on the parent affect with this ability as its delegate, and puts the
 * source enemy itself in the list. OnTriggerEnter and OnTriggerExit keep _enemiesToAffect in step
 * with the BaseEnemyEntity colliders inside that radius. ApplyToModifier builds a percentage
 * Health modifier and applies it to each living, active, non-totem enemy in the list whose health
 * differs from its default, spawning optional FX on each one. Deactivate and Reset empty the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting;
using com.fenbenix.td.entities;
using com.fenbenix.td.utils;


namespace com.fenbenix.td.affecting.abilities
{
    /*
     * Ability Healer
     */
    public class AbilityHealer : Ability
    {
        /// <summary>
        /// Enemies currently inside the aura radius, plus the healer itself. Trigger entries are
        /// checked with Contains, so they do not duplicate.
        /// </summary>
        private List<BaseEnemyEntity> _enemiesToAffect = null;

        /// <summary>
        /// Each constructor and Start makes sure a list exists before the trigger callbacks or
        /// ApplyToModifier use it.
        /// </summary>
        public AbilityHealer()
        {
            if (_enemiesToAffect == null)
            {
                _enemiesToAffect = new List<BaseEnemyEntity>();
            }
            else
            {
                _enemiesToAffect.Clear();
            }
        }

        public AbilityHealer(AbilitySettingsSL settings)
            : base(settings)
        {
            if (_enemiesToAffect == null)
            {
                _enemiesToAffect = new List<BaseEnemyEntity>();
            }
            else
            {
                _enemiesToAffect.Clear();
            }
        }

        public override void Start()
        {
            base.Start();

            if (_enemiesToAffect == null)
            {
                _enemiesToAffect = new List<BaseEnemyEntity>();
            }
            else
            {
                _enemiesToAffect.Clear();
            }
            if (parentComponent != null && parentComponent.parentAffect != null)
            {
                // The collider is created only when the affect has a game object and the radius is
                // positive; with radius 0 the list holds just the healer.
                if (parentComponent.parentAffect.info.gameObject && settings.radius > 0)
                {
                    parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, (ITriggerDelegate)this, 1);
                }
            }

            // The source is cast directly to BaseEnemyEntity, so this ability requires the
            // affect's source to be an enemy. It is added without a radius check so the healer can
            // heal itself.
            _enemiesToAffect.Add((BaseEnemyEntity)parentComponent.parentAffect.Source);
        }


        override protected void AddAbilityFX()
        {
            // не разрешаем нормально ставить эффекты на спавнящихся юнитов, способность срабатывает раньше, чем ставятся эффекты
        }

        public override bool ApplyToModifier(ref com.fenbenix.td.affecting.modifiers.Modifier modifier, com.fenbenix.td.affecting.modifiers.Modifier damageModifier)
        {
            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                // Healing runs only when the incoming modifier has no Health field. In every other
                // case, including a successful base apply, the method returns false.
                if (settings.healthPercent != 0.0f && settings.radius > 0 && _enemiesToAffect.Count > 0 && modifier.HasModifierField(ModifierFieldTypes.Health) == false)
                {
                    com.fenbenix.td.affecting.modifiers.Modifier healModifier = new com.fenbenix.td.affecting.modifiers.Modifier();
                    ModifierField healField = new ModifierField();
                    healField.isApplyToDefault = false;
                    healField.valueType.fromDefault = true;
                    healField.valueType.type = ModifierValueTypes.isPercent;
                    healField.modType = ModifierFieldTypes.Health;
                    healField.modValue = settings.healthPercent;
                    healField.defaultValue = healField.modValue;
                    healField.applyType = ModifierApplyTypes.Additive;
                    // A single healModifier instance is built once and applied to every qualifying
                    // enemy in the loop below.
                    healModifier.AddField(healField);

                    foreach (GameEntity enemy in _enemiesToAffect)
                    {
                        BaseEnemyEntity entity = enemy as BaseEnemyEntity;
                        if (entity.isAlive && entity.isActive && !entity.isTotem)
                        {
                            ModifierField entityHealthField = entity.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health);
                            // Enemies whose current health equals their default are skipped, so
                            // units at full health get neither healing nor FX.
                            if (entityHealthField.modValue == entityHealthField.defaultValue)
                            {
                                continue;
                            }
                            //вот тут нужно обрабатывать визуал
                            if (settings.fx != null && !string.IsNullOrEmpty(settings.fx.name))
                            {
                                // An FX object is fetched by lower-cased name once for each healed
                                // enemy, so one heal tick can spawn several visuals.
                                GameEntity effectVisual = Library.instance.GetSessionFXObjectByName(settings.fx.name.ToLower());

                                // With follow set, the FX is parented to the healed enemy at zero
                                // local offset; otherwise it is placed at the healer's world
                                // position and left there.
                                if (settings.fx.follow)
                                {
                                    effectVisual.info.transform.parent = entity.info.transform;
                                    effectVisual.info.transform.localPosition = Vector3.zero;
                                }
                                else
                                {
                                    effectVisual.info.transform.position = parentComponent.parentAffect.Source.info.transform.position;
                                }

                                // A zero duration attaches no AutoDestroyer. Otherwise the
                                // destroyer is also hooked to the healed enemy's onDeactivated
                                // event through OnOwnerDeactivated.
                                if (settings.fx.duration != 0f)
                                {
                                    AutoDestroyer destroyer = effectVisual.AddAutoDestroyer();
                                    destroyer.InitWithGameManager();
                                    entity.onDeactivated += destroyer.OnOwnerDeactivated;
                                    destroyer.SetDelay = settings.fx.duration;
                                    destroyer.Run();
                                }
                            }

                            entity.modifierComponent.ApplyModifier(healModifier, false);
                        }
                    }
                    // Returns true once the heal pass ran, even if every enemy in the list was
                    // skipped.
                    return true;
                }

            }
            return false;
        }

        public void OnTriggerEnter(Collider collider)
        {
            // The enemy component is read from the collider's transform; colliders without a
            // BaseEnemyEntity are ignored.
            BaseEnemyEntity enemy = collider.transform.GetComponent<BaseEnemyEntity>();
            if(enemy != null)
            {
                if (!_enemiesToAffect.Contains(enemy))
                {
                    _enemiesToAffect.Add(enemy);            // Добавляем врагов в список на добавление.
                }
            }
        }

        public void OnTriggerExit(Collider collider)
        {
            BaseEnemyEntity enemy = collider.transform.GetComponent<BaseEnemyEntity>();
            if(enemy != null)
            {
                if (_enemiesToAffect.Contains(enemy))
                {
                    _enemiesToAffect.Remove(enemy);           // Удаляем из списка лечения.

                }
            }
        }

        /// <summary>
        /// The list is cleared before the base deactivation so that no stale enemy references
        /// remain.
        /// </summary>
        public override void Deactivate()
        {
            _enemiesToAffect.Clear();
            base.Deactivate();
        }
        public override void Reset()
        {
            base.Reset();
            _enemiesToAffect.Clear();
        }
    }
}
