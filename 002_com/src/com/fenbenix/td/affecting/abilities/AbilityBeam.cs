/*
 * Implements a beam that stays on one enemy and grows its damage with each hit. ApplyToModifier
 * adds a Health field derived from the shooter's base damage and a tick counter that climbs up to
 * tickCount. A LineRenderer from the effect visuals is stretched between source and destination on
 * each Update. The shooter's modifier events keep the base damage current, and once the shooter
 * stops targeting the enemy the beam marks focus lost and deactivates. Reset clears the counter,
 * the base damage and the focus flag for reuse.
 */
namespace com.fenbenix.td.affecting.abilities
{
    using UnityEngine;
    using com.fenbenix.td.affecting.modifiers;
    using com.fenbenix.td.core;
    using com.fenbenix.td.utils;
    using System;
    using com.fenbenix.td.affecting.abilities;

    /// <summary>
    /// <c>AbilityBeam</c> class defines the increasing damage depending on 
    /// period of time being attacked by the same tower
    /// </summary>
    public class AbilityBeam : Ability
    {
        protected int _attackCount = 0;
        public int attackCount { get { return _attackCount; } }
        protected int _beamTickCounter = 0;
        public int beamTickCounter { get { return _beamTickCounter; } }
        protected LineRenderer _lineRenderer = null;
        /// <summary>
        /// Once set, stays true until Reset or the constructor clears it.
        /// </summary>
        private bool _losedFocus = false;
        /// <summary>
        /// Base damage read from the shooter's current Health field; zero means it has not been
        /// read yet.
        /// </summary>
        private float _defaultDamage = 0f;
        public float defaultDamage { get { return _defaultDamage; } }
        private BaseShooter _shooter = null;

        public AbilityBeam() { }

        public AbilityBeam(AbilitySettingsSL settings)
            : base(settings)
        {
            _beamTickCounter = 0;
            _defaultDamage = 0f;
            _losedFocus = false;
        }

        public override float GetAbilityFirstValue(Modifier modifier)
        {
            return settings.healthPercent;
        }

        public override float GetAbilitySecondValue(Modifier modifier)
        {
            return settings.tickCount;
        }

        public override float GetAbilityMultiplierDPS(Modifier modifier)
        {
            return 2f;
        }

        public override void Start()
        {
            base.Start();
            _shooter = parentComponent.parentAffect.Source as BaseShooter;
            if (null != _shooter)
            {
                // Removing before adding keeps a single subscription per handler even if Start
                // runs again on a reused instance.
                _shooter.modifierComponent.onModifierApplied -= OnShooterModifiersChange;
                _shooter.modifierComponent.onModifierApplied += OnShooterModifiersChange;

                _shooter.modifierComponent.onModifierUnapplied -= OnShooterModifiersChange;
                _shooter.modifierComponent.onModifierUnapplied += OnShooterModifiersChange;
            }

            _nextUnapplyTime = -1f; // unlimited to lose focus load
        }

        protected override void AddAbilityFX()
        {
            base.AddAbilityFX();

            // Point 0 of the line is the destination and point 1 is the source; Update refreshes
            // both each frame while working.
            _lineRenderer = _abilityFX.GetComponent<LineRenderer>();
            if (null != _lineRenderer)
            {
                _lineRenderer.SetPosition(0, parentComponent.parentAffect.Destination.info.transform.position);
                _lineRenderer.SetPosition(1, parentComponent.parentAffect.Source.info.transform.position);
            }
        }

        public override void Update()
        {
            base.Update();

            if( IsWorking && null != parentComponent && null != parentComponent.parentAffect)
            {
                if (null != _lineRenderer && null != parentComponent.parentAffect.Destination)
                {
                    _lineRenderer.SetPosition(0, parentComponent.parentAffect.Destination.info.transform.position);
                    _lineRenderer.SetPosition(1, parentComponent.parentAffect.Source.info.transform.position);
                }

                if (parentComponent.parentAffect.Source != null && parentComponent.parentAffect.Destination != null && null != _shooter)
                {
                    // Focus is lost when the destination is no longer among the shooter's enemies
                    // to shoot, or is not its current target.
                    if (!_shooter.enemiesToShoot.Contains(parentComponent.parentAffect.Destination as BaseEnemyEntity)
                        || parentComponent.parentAffect.Destination != _shooter.currentEnemyToShoot)
                    {
                        _losedFocus = true;
                    }
                }
            }

            if (_losedFocus)
            {
                Deactivate();
            }
        }

        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            // calculate damage
            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                // A modifier that already carries Health only seeds _defaultDamage, and only while
                // it is still zero. The growing beam field is added only when Health is absent.
                if (modifier.HasModifierField(ModifierFieldTypes.Health))
                {
                    if (_defaultDamage == 0f && null != _shooter)
                    {
                        _defaultDamage = _shooter.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue;
                    }
                }
                else
                {
                    ModifierField field = new ModifierField();
                    field.isApplyToDefault = false;
                    field.valueType.type = ModifierValueTypes.isRealValue;
                    field.modType = ModifierFieldTypes.Health;
                    // Example: base damage 10, healthPercent 20 and tick counter 3 give 10 + 10 *
                    // 20 * 3 * 0.01 = 16. The counter stops rising at tickCount, so the damage
                    // caps there.
                    field.modValue = _defaultDamage + _defaultDamage * settings.healthPercent * _beamTickCounter * 0.01f;
                    field.defaultValue = field.modValue;
                    field.applyType = ModifierApplyTypes.Additive;
                    modifier.AddField(field);
                    if (_beamTickCounter < settings.tickCount)
                    {
                        _beamTickCounter++;
                    }

                    PingUp(false);
                }

                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Play some predefined sound
        /// </summary>
        public override void PlayAbilitySound()
        {
            if (null != settings.sfx)
            {
                foreach (GameEntitySFXSL sfx in settings.sfx)
                {
                    // Plays only the first sound whose event is named Activate, at full relative
                    // volume. It is positioned at the shooter, or given no transform when there is
                    // no shooter.
                    if (sfx.eventName.Equals("Activate"))
                    {
                        sfx.relativeVolume = 1f;
                        AudioManager.Instance.PlayEvent(sfx, _shooter == null?null:_shooter.gameObject.transform);
                        break;
                    }
                }
            }
        }

        public override bool ReplaceAbility(IAbility replacedAbility)
        {
            // Returns true only when both beams share the same source.
            if(replacedAbility.parentComponent.parentAffect.Source == parentComponent.parentAffect.Source)
            {
                return true;
            }

            return false;
        }
        
        public override void Reset()
        {
            base.Reset();
            _beamTickCounter = 0;
            _defaultDamage = 0f;
            _losedFocus = false;
        }

        public override void LoseFocus()
        {
            // Sets the focus flag before deactivating, so later Updates also deactivate until
            // Reset.
            _losedFocus = true;
            Deactivate();
        }

        private void OnShooterModifiersChange(Modifier applyModifier)
        {
            if (null != _shooter)
            {
                // Rereads the base damage whenever the shooter's modifiers change, so the next hit
                // scales from the new value.
                _defaultDamage = _shooter.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue;
            }
        }
    }
}
