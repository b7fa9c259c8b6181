/*
 * Base class and factory for abilities that an AbilityComponent runs on a modifier. CreateAbility
 * picks the subclass from settings.abilityType. WarmUp rolls the chance and chooses the lifecycle,
 * ApplyToModifier passes the cooldown and calls Start, and Update advances _applyTimer each frame.
 * Update only records tick and end requests through PingUp and PingDown, in the WaitForPingUp and
 * WaitForPingDown flags. Stop, Deactivate and Reset clear the run state in different depths, and
 * Release returns the instance to a pool or to a BecameUnused subscriber.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;
using UnityEngine;
using com.fenbenix.td.map;

namespace com.fenbenix.td.affecting.abilities
{
	public class Ability : IComparable, IAbility, ITriggerDelegate, IReusable
	{
		protected AbilityComponent _parentComponent;

		protected bool _isWorking;
		protected bool _deactivated;
		protected bool _blocked;

		[NonSerialized]
		protected AbilityTypes _blockAbilitiesOnApply;

		[NonSerialized]
		protected AbilityTypes _abilityType;

		/// <summary>
		/// Both times are measured on _applyTimer; -1 and 0 mean nothing is planned.
		/// </summary>
		protected float _nextApplyTime;
		protected float _nextUnapplyTime;

		protected bool _reactOnLoseFocus;

		protected List<GameEntity> _abilityFXs;
		protected GameEntity _abilityFX;

		/// <summary>
		/// Counts the ticks fired since the last Start, Reset or replacement; Update compares it
		/// with settings.tickCount.
		/// </summary>
		protected int _tickCounter;

		protected Modifier _defaultModifier;

		/// <summary>
		/// Leaves settings null, and _notReplaceable keeps its initializer value of true.
		/// </summary>
		public Ability()
		{
            _visualDamageCoef = GlobalPreferences.Instance.GetValue ("visualDamageCoef").ToFloat();
		}

        public Ability(AbilitySettingsSL settings)
		{
			_settings = settings;

			_abilityType = FlagsHelper.Set<AbilityTypes>(_abilityType, settings.abilityType);

			_blockAbilitiesOnApply = FlagsHelper.Set<AbilityTypes>(_blockAbilitiesOnApply, AbilityTypes.Unknown);

			// Overrides the field initializer, so an ability built from settings is replaceable
			// unless the XML says otherwise.
			_notReplaceable = settings.notReplaceable;

			_cooldownTimer = 0;

		  _visualDamageCoef = GlobalPreferences.Instance.GetValue ("visualDamageCoef").ToFloat();
		}

		public event EventHandler onAbilityStart;
		public event EventHandler onAbilityStop;
		public event EventHandler onAbilityPingUp;
		public event EventHandler onAbilityPingDown;
		public event EventHandler BecameUnused;

		#region ioAbility Members

		public bool triggerStay { get; set; }

		public AbilityComponent parentComponent
		{
			get { return _parentComponent; }
			set { _parentComponent = value; }
		}


		private AbilitySettingsSL _settings;

		public AbilitySettingsSL settings
		{
			get { return _settings; }
			set { _settings = value; }
		}
		
		private AbilityLifecycle _lifeCycle;

		public AbilityLifecycle Lifecycle
		{
			get { return _lifeCycle; }
		}
	
		public bool IsWorking
		{
			get { return _isWorking; }
		}

		public bool Deactivated
		{
			get { return _deactivated; }
			set
			{ _deactivated = value; }
		}

		public bool IsEnchanting { get; set; }

		public bool IsPersistent { get; set; }

		public AbilityTypes AbilityType
		{
			get { return _abilityType; }
		}
		public bool WaitForPingUp{ get; set;}

		public bool WaitForPingDown{ get; set;}

		public bool CouldBeApplied { get; set; }

		public bool blocked
		{
			get { return _blocked; }
			set { _blocked = value; }
		}
		public AbilityTypes blockAbilitiesOnApply
		{
			get { return _blockAbilitiesOnApply; }
		}
		public float nextApplyTime
		{
			get { return _nextApplyTime; }
		}
		public float nextUnapplyTime
		{
			get { return _nextUnapplyTime; }
			set { _nextUnapplyTime = value; }
		}
		public bool reactOnLoseFocus
		{
			get { return _reactOnLoseFocus; }
		}
		public List<GameEntity> AbilityFXs
		{
			get { return _abilityFXs; }
			set { _abilityFXs = value; }
		}
		public GameEntity AbilityFX
		{
			get { return _abilityFX; }
			set { _abilityFX = value; }
		}

		protected float _applyTimer;
		public float applyTimer
		{
			get { return _applyTimer; }
		}
		
		protected bool _notReplaceable = true;

		protected bool _wasReplaced;
		public bool wasReplaced
		{
			get { return _wasReplaced; }
		}
		public bool notReplaceable
		{
			get { return _notReplaceable; }
		}
		protected bool _wasApplied;
		public bool wasApplied
		{
			get { return _wasApplied; }
			set { _wasApplied = value; }
		}

		protected bool _wasUnapplied;
		public bool wasUnapplied
		{
			get { return _wasUnapplied; }
			set { _wasUnapplied = value; }
		}

		protected AbilityTypes _blockerType;
		public AbilityTypes blockerType
		{
			get { return _blockerType; }
			set { _blockerType = value; }
		}

		protected float _cooldownTimer;

		protected float _visualDamageCoef;

		#endregion
        /// <summary>
        /// Maps each listed ability type to its subclass and falls back to a plain Ability for any
        /// other type. The settings object is passed on as is, not copied.
        /// </summary>
        public static Ability CreateAbility(AbilitySettingsSL settings)
        {
            AbilityTypes type = settings.abilityType;
            switch (type)
            {
                case AbilityTypes.Dot:
                    return new AbilityDot(settings);
                case AbilityTypes.CriticalDamage:
                    return new AbilityCriticalDamage(settings);
                case AbilityTypes.Slowdown:
                    return new AbilitySlowdown(settings);
                case AbilityTypes.Debuff:
                    return new AbilityDebuff(settings);
                case AbilityTypes.Deminishing:
                    return new AbilityDeminishing(settings);
                case AbilityTypes.Splash:
                    return new AbilitySplash(settings);
                case AbilityTypes.MagicSplash:
                    return new AbilityMagicSplash(settings);
                case AbilityTypes.Stun:
                    return new AbilityStun(settings);
                case AbilityTypes.Knockback:
                    return new AbilityKnockback(settings);
                case AbilityTypes.Beam:
                    return new AbilityBeam(settings);
                case AbilityTypes.Chain:
                    return new AbilityChain(settings);
                case AbilityTypes.RangeBuff:
                    return new AbilityRangeBuff(settings);
                case AbilityTypes.RangeAccelerator:
                    return new AbilityRangeAccelerator(settings);
                case AbilityTypes.Buff:
                    return new AbilityBuff(settings);
                case AbilityTypes.Booster:
                    return new AbilityBooster(settings);
                case AbilityTypes.Antistealth:
                    return new AbilityAntistealth(settings);
                case AbilityTypes.Shield:
                    return new AbilityShield(settings);
                case AbilityTypes.Invisible:
                    return new AbilityInvisible(settings);
                case AbilityTypes.Healer:
                    return new AbilityHealer(settings);
                case AbilityTypes.Transporter:
                    return new AbilityTransporter(settings);
                case AbilityTypes.Accelerator:
                    return new AbilityAccelerator(settings);
                case AbilityTypes.Spawner:
                    return new AbilitySpawner(settings);
                case AbilityTypes.Regenerator:
                    return new AbilityRegenerator(settings);
                case AbilityTypes.Antislower:
                    return new AbilityAntislower(settings);
                case AbilityTypes.Teleporter:
                    return new AbilityTeleporter(settings);
                case AbilityTypes.Mine:
                    return new AbilityMine(settings);
            }
            return new Ability(settings);
        }

		public virtual void WarmUp()
		{			
			// A deactivated ability ignores WarmUp until Reset or the Deactivated setter clears
			// the flag.
			if (!_deactivated)
			{
				_deactivated = false;
				CouldBeApplied = true;

				// A chance of 0 means the ability always applies. Otherwise a uniform value in
				// [0,1) must not exceed chance: with chance 0.3, a roll of 0.2 passes and 0.5
				// fails.
				if (settings.chance != 0)
				{
				    System.Random rnd = new System.Random();
				    float value = (float)rnd.NextDouble();
					if (value > settings.chance)
					{
						CouldBeApplied = false;

						if (!_wasReplaced)
						{
							// A failed roll deactivates every trigger but Attack. An Attack
							// ability stays active with CouldBeApplied false, so ApplyToModifier
							// refuses it.
							if (settings.trigger != AbilityTriggers.Attack)
							{
								Deactivate();
							}
                           
						}
					}
				}

				
				// A replaced ability keeps its timer and lifecycle, because ReplaceAbility has
				// already restarted them.
				if (!_wasReplaced)
				{
				    _applyTimer = 0.0f;
					// tickDuration above 0 wins and gives Ticker. Otherwise durationSeconds picks
					// the lifecycle: above 0 gives Timer, below 0 gives Passive, and 0 gives Once.
					if (settings.tickDuration > 0.0f)
						_lifeCycle = AbilityLifecycle.Ticker;
					else
					{
						_nextApplyTime = 0.0f;
						_lifeCycle = AbilityLifecycle.Once;
						if (settings.durationSeconds > 0.0f)
							_lifeCycle = AbilityLifecycle.Timer;
						else if (settings.durationSeconds < 0.0f)
							_lifeCycle = AbilityLifecycle.Passive;
					}

					// These triggers ask for their first ping right away instead of waiting for an
					// apply.
					if (settings.trigger == AbilityTriggers.Immediate || settings.trigger == AbilityTriggers.Death)
					{
						if (CouldBeApplied)
							PingUp(true);
					}

					if(settings.trigger == AbilityTriggers.Attack)
					{
						parentComponent.parentAffect.priority = 0;
					}
				}
			}			
		}

		public virtual void Start()
		{
			if (IsWorking)
				return;

			if(!_wasReplaced)
				_applyTimer = 0.0f;

			// With tickDuration 0.5 and tickCount 4, the end falls at 2.0 and the first tick at
			// 0.5. A negative durationSeconds leaves the end unplanned, so the ticks run without a
			// stop.
			if(Lifecycle == AbilityLifecycle.Ticker)
			{
			    if (settings.durationSeconds >= 0.0f)
			        nextUnapplyTime = settings.tickDuration*settings.tickCount;
			    _nextApplyTime = _applyTimer + settings.tickDuration;
			}

		    if (Lifecycle == AbilityLifecycle.Timer)
				nextUnapplyTime = settings.durationSeconds;

			_isWorking = true;

		    if (!wasReplaced)
		        AddAbilityFX();

			// The notification is shown only on a first start, only while a Library instance
			// exists, and never for a FieldTileEntity target.
			if (!wasReplaced && settings.notification != null && null != Library.instance &&
			    !(parentComponent.parentAffect.Destination is FieldTileEntity))
			{
				NotificationManager.Instance.NotifyWithSettingAndEntity(settings.notification, (GameEntity)parentComponent.Owner);
			}

            // Set before onAbilityStart is raised, so handlers already see the ability as started;
            // Update will not ping down until this is true.
            _wasStarted = true;

            if (onAbilityStart != null)
                onAbilityStart(this, EventArgs.Empty);
		}


        protected bool _wasStarted;

        public bool wasStarted
        {
            get { return _wasStarted; }
        }

        public virtual void Stop()
        {
            if (!IsWorking)
                return;

            _isWorking = false;

			if(_wasStarted)
				DestroyAbilityFX();

			// Update's ping-down branch needs a positive value, so -1 means no planned end.
			nextUnapplyTime = -1;
			// Its effect is undone: an Attack ability fires again on the next hit as a new one.
			_wasReplaced = false;

		    if (onAbilityStop != null)
		        onAbilityStop(this, EventArgs.Empty);
        }

		/// <summary>
		/// Does nothing while the ability is not working. While _nextUnapplyTime is 0, as on a new
		/// instance before Start plans an end, it only advances the timer.
		/// </summary>
		public virtual void Update()
		{
			if (!IsWorking)
				return;

			_applyTimer += Time.deltaTime;

			if (_nextUnapplyTime != 0.0f)
			{
				// The end takes precedence over a tick due in the same frame. A blocked or
				// deactivated ability, or one that has not started, keeps running past its end
				// time.
				if (_applyTimer >= _nextUnapplyTime && !blocked && _nextUnapplyTime > 0.0f && !_deactivated && wasStarted)
				{
				    PingDown(true);
				    if (onAbilityPingDown != null)
				        onAbilityPingDown(this, EventArgs.Empty);
				}
				else if (settings.tickDuration > 0.0f && settings.tickCount != 0 && _applyTimer >= _nextApplyTime)
				{
				    // A negative tickCount or durationSeconds lets the ticks continue without
				    // limit. The next tick is timed from the current frame, not from the planned
				    // time: with tickDuration 0.5, a frame at 0.52 plans the next tick at 1.02.
				    if (_tickCounter < settings.tickCount || settings.tickCount < 0 || settings.durationSeconds < 0.0f)
				    {
				        _tickCounter++;
				        _nextApplyTime = _applyTimer + settings.tickDuration;
                        // A blocked tick is still counted and rescheduled, but it sends no PingUp.
                        if (!blocked)
                        {
                            PingUp(true);
                            if (onAbilityPingUp != null)
                                onAbilityPingUp(this, EventArgs.Empty);
                        }
                    }
				}
			}
		}


		public virtual void PingUp(bool up)
		{
			WaitForPingUp = up;
		}

		/// <summary>
		/// Only PingDown(false) stops the ability here; true just records the request.
		/// </summary>
		public virtual void PingDown(bool down)
		{
			WaitForPingDown = down;
			if(!down)
				Stop();
		}
		
        /// <summary>
        /// Unlike Stop, this raises no onAbilityStop, keeps nextUnapplyTime and _wasStarted, and
        /// leaves the ability refused by WarmUp and ApplyToModifier.
        /// </summary>
        public virtual void Deactivate()
        {
            _isWorking = false;
            _wasApplied = false;
			_wasUnapplied = false;
			_applyTimer = 0.0f;
            _deactivated = true;
            if (_wasStarted)
                DestroyAbilityFX();
        }

        /// <summary>
        /// Clears the run state for reuse, but keeps CouldBeApplied, the lifecycle, the cooldown
        /// stamp, blocked and any FX list.
        /// </summary>
        public virtual void Reset()
        {
			_tickCounter = 0;
			_nextApplyTime = -1;
			nextUnapplyTime = -1;
			_wasApplied = false;
			_wasUnapplied = false;
			_applyTimer = 0.0f;
            _wasStarted = false;
            _deactivated = false;
			_wasReplaced = false;
			_isWorking = false;
        }

        /// <summary>
        /// The argument is only tested for null, and null changes nothing. Setting _wasReplaced
        /// makes a later WarmUp skip the lifecycle setup and makes Start skip its FX and
        /// notification.
        /// </summary>
        public virtual bool ReplaceAbility(IAbility replacedAbility)
        {
            if (replacedAbility != null)
            {
                _wasReplaced = true;
				_applyTimer = 0.0f;
            	_tickCounter = 0;
				// The ticks start over with the timer (Start, which plans them, does nothing
				// while working).
				_nextApplyTime = settings.tickDuration;
                // The effect is swapped here, since Start adds none for a replaced ability.
                DestroyAbilityFX();
				AddAbilityFX();
                if (CouldBeApplied)
                    Start();
                return true;
            }
            return false;
        }

		/// <summary>
		/// The cooldown is measured on parentComponent.PlayTime. With cooldown 2, applies at 0, 1
		/// and 2.5 succeed at 0 and 2.5; the apply at 1 fails. A failed cooldown refuses that apply
		/// alone and leaves CouldBeApplied as it is.
		/// </summary>
		public virtual bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
		{
			if (settings.cooldown != 0)
			{
				// _cooldownTimer starts at 0, and the gap must be strictly greater than cooldown:
				// with cooldown 2 and no earlier apply, PlayTime 2 fails and 2.1 passes, which
				// stamps 2.1. The stamp is taken before the CouldBeApplied check, so an apply
				// refused there still uses up the cooldown.
				if (parentComponent.PlayTime - _cooldownTimer > settings.cooldown)
					_cooldownTimer = parentComponent.PlayTime;
				else
					return false;
			}

			// The base changes no field of the modifier; subclasses add theirs after this returns
			// true.
			if (CouldBeApplied && !Deactivated)
			{
                PlayAbilitySound();

				_wasApplied = true;
				_wasUnapplied = false;
				if(!IsWorking)
					Start();
				return true;
			}
			return false;
		}

	    /// <summary>
	    /// Plays only the first sfx entry named "Activate". It writes relativeVolume into that
	    /// shared settings entry and places the sound at the source tower when the source is a
	    /// BaseShooter, else with a null transform.
	    /// </summary>
	    public virtual void PlayAbilitySound()
	    {
            if (settings.sfx != null)
            {
                for (int i = 0; i < settings.sfx.Length; i++)
                {
                    if (settings.sfx[i].eventName.Equals("Activate"))
                    {
                        settings.sfx[i].relativeVolume = 0.8f;
                        Transform transform = null;

                        BaseShooter parentTowerEntity = parentComponent.parentAffect.Source as BaseShooter;
                        if (null != parentTowerEntity)
                        {
                            transform = parentTowerEntity.gameObject.transform;
                        }

                        AudioManager.Instance.PlayEvent(settings.sfx[i], transform);
                        break;
                    }
                }
            }
	    }

		/// <summary>
		/// Removes any Health field, whichever ability put it there, and always reports success.
		/// </summary>
		public virtual bool UnapplyFromModifier(ref Modifier modifier)
		{
			if (modifier.HasModifierField(ModifierFieldTypes.Health))
				modifier.RemoveField(ModifierFieldTypes.Health);
			return true;
		}

		/// <summary>
		/// Unlike UnapplyFromModifier, removes Health only when this ability's own settings change
		/// health.
		/// </summary>
		public virtual void RemoveAbilityFromModifier(ref Modifier modifier)
		{
			if (settings.healthReal != 0f || settings.healthPercent != 0)
				if(modifier.HasModifierField(ModifierFieldTypes.Health))
					modifier.RemoveField(ModifierFieldTypes.Health);
		}

		public virtual void LoseFocus()
		{
		}


		public override int GetHashCode()
		{
			// The sum is done in float, so large hash values are rounded before the cast to int.
			float type = (float)AbilityType;
			float val = type + settings.GetHashCode();
			return (int) val;
		}
		/// <summary>
		/// Needs a non-empty fx name, a parent component and its affect; otherwise it only creates
		/// the list.
		/// </summary>
		protected virtual void AddAbilityFX()
		{
			if (_abilityFXs == null)
				_abilityFXs = new List<GameEntity>();

			if (settings != null && settings.fx != null && !string.IsNullOrEmpty(settings.fx.name) && null != parentComponent && null != parentComponent.parentAffect)
			{
				// A following effect is fetched once and then reused, while every non-following
				// call fetches a new one.
				if (_abilityFXs.Count == 0 || !settings.fx.follow)
				{
					_abilityFX = Library.instance.GetSessionFXObjectByName(settings.fx.name.ToLower());

					_abilityFXs.Add(_abilityFX);
				}

				if (null != _abilityFX)
				{
					if (!settings.fx.follow)
					{
						_abilityFX.info.transform.position = parentComponent.parentAffect.fxContainer.transform.position;
					}
					else
					{
						parentComponent.parentAffect.AddFXToAffect(_abilityFX);
					}


					// A duration of 0 keeps the effect until DestroyAbilityFX; a following effect
					// with a duration also ends when the affect is deactivated.
					if (settings.fx.duration != 0)
					{
						AutoDestroyer autoDestroyer = _abilityFX.AddAutoDestroyer();
						autoDestroyer.InitWithGameManager();
						if (settings.fx.follow)
						{
							parentComponent.parentAffect.onDeactivated += autoDestroyer.OnOwnerDeactivated;
						}
						autoDestroyer.SetDelay = settings.fx.duration;
						autoDestroyer.Run();
					}
				}
			}
		}
		
		protected virtual void DestroyAbilityFX()
		{
			if (_abilityFXs != null && _abilityFXs.Count > 0)
			{
				for (int i = 0; i < _abilityFXs.Count; i++)
				{
					if (null != _abilityFXs[i] && !string.IsNullOrEmpty(settings.fx.name))
					{
						// Effects with a duration are left to fade over it, and that happens only
						// while a GameManager exists.
						if (settings.fx.duration == 0)
						{
							_abilityFXs[i].Release();
						}
						else
						{
							AutoDestroyer autoDestroyer = _abilityFXs[i].AddAutoDestroyer();
							if (null != autoDestroyer && GameManager.Exists)
							{
								autoDestroyer.InitWithGameManager();
								autoDestroyer.SetDelay = settings.fx.duration;
								autoDestroyer.Run();
							}
						}
					}
				}
				_abilityFXs.Clear();
				_abilityFXs.TrimExcess();
				_abilityFX = null;
			}
			else if(null != _abilityFX)
			{
				_abilityFX.Release();
				_abilityFX = null;
			}
		}

		public int CompareTo(object compared)
		{
			// A null or a non-Ability always sorts below this one.
			if (compared == null) return 1;

			Ability abil = compared as Ability;
			if (abil == null) return 1;

			// Health is compared first when both abilities set the same kind of health value, then
			// speed in the same way, and only after that deminishAbility and the list length.
			// Larger effects count as greater: healthReal -10 against -5 gives 1. If the signs
			// differ, the comparison returns 0 without looking at speed.
			if (
				(settings.healthPercent != 0 && abil.settings.healthPercent != 0 ||
				 settings.healthReal != 0 && abil.settings.healthReal != 0))
			{
				//first compare by health values
				if (settings.healthReal < 0 && abil.settings.healthReal < 0)
				{
					//both damages -> less damage is lesser ability
					if (settings.healthReal < abil.settings.healthReal) return 1;
					if (settings.healthReal > abil.settings.healthReal) return -1;
					return 0;
				}
				if (settings.healthReal > 0 && abil.settings.healthReal > 0)
				{
					//both heals -> less heal is lesser ability
					if (settings.healthReal > abil.settings.healthReal) return 1;
					if (settings.healthReal < abil.settings.healthReal) return -1;
					return 0;
				}
				if (settings.healthPercent > 0 && abil.settings.healthPercent > 0)
				{
					//both health percents
					if (settings.healthPercent > abil.settings.healthPercent) return 1;
					if (settings.healthPercent < abil.settings.healthPercent) return -1;
					return 0;
				}
				if (settings.healthPercent < 0 && abil.settings.healthPercent < 0)
				{
					//both health percents
					if (settings.healthPercent < abil.settings.healthPercent) return 1;
					if (settings.healthPercent > abil.settings.healthPercent) return -1;
					return 0;
				}
			}
			else if (
				(settings.speedReal != 0 && abil.settings.speedReal != 0 ||
				 settings.speedPercent != 0 && abil.settings.speedPercent != 0))
			{
				//then compare by speed values
				if (settings.speedReal < 0 && abil.settings.speedReal < 0)
				{
					//both slowdown -> less slowdown is lesser ability
					if (settings.speedReal < abil.settings.speedReal) return 1;
					if (settings.speedReal > abil.settings.speedReal) return -1;
					return 0;
				}
				if (settings.speedReal > 0 && abil.settings.speedReal > 0)
				{
					//both speedup -> less speedup is lesser ability
					if (settings.speedReal > abil.settings.speedReal) return 1;
					if (settings.speedReal < abil.settings.speedReal) return -1;
					return 0;
				}
				if (settings.speedPercent > 0 && abil.settings.speedPercent > 0)
				{
					//both speed percents
					if (settings.speedPercent > abil.settings.speedPercent) return 1;
					if (settings.speedPercent < abil.settings.speedPercent) return -1;
					return 0;
				}
				if (settings.speedPercent < 0 && abil.settings.speedPercent < 0)
				{
					//both speed percents
					if (settings.speedPercent < abil.settings.speedPercent) return 1;
					if (settings.speedPercent > abil.settings.speedPercent) return -1;
					return 0;
				}
			}
			else
			{
				if (settings.deminishAbility > abil.settings.deminishAbility) return 1;
				if (settings.deminishAbility < abil.settings.deminishAbility) return -1;

				// A list against none gives 1, but none against a list gives 0.
				if (settings.abilitiesList != null)
				{
					if (abil.settings.abilitiesList != null)
					{
						if (settings.abilitiesList.Length > abil.settings.abilitiesList.Length) return 1;
						if (settings.abilitiesList.Length < abil.settings.abilitiesList.Length) return -1;
					}
					else
						return 1;
				}

			}
			return 0;
		}

		public virtual float GetAbilityFirstValue(Modifier modifier)
		{
			return 0.0f;
		}

		public virtual float GetAbilitySecondValue(Modifier modifier)
		{
			return 0.0f;
		}

		public virtual float GetAbilityDPS(Modifier modifier)
		{
			return 0.0f;
		}

		/// <summary>
		/// The neutral default is 1 so that a multiplier leaves DPS unchanged, while the other
		/// getters default to 0.
		/// </summary>
		public virtual float GetAbilityMultiplierDPS(Modifier modifier)
		{
			return 1.0f;
		}

	    public virtual bool IsVirable
	    {
	        get { return false; }
	    }

		#region poolable members

		public bool IsNotPoolable
		{
            get { return isNotPoolable; }
		}

        public bool isNotPoolable = false;

		/// <summary>
		/// Resets the ability and drops its event handlers, except BecameUnused. When BecameUnused
		/// has subscribers, they take the instance; otherwise it goes back to the AbilityPool.
		/// </summary>
		public void Release()
		{
			Reset();

			onAbilityStart = null;
			onAbilityStop = null;
			onAbilityPingUp = null;
			onAbilityPingDown = null;

			parentComponent = null;

		    if (BecameUnused != null)
		        BecameUnused(this, EventArgs.Empty);
		    else
		        GameManager.Instance.AbilityPool.ReleaseObject(this);
		}

		public bool isReleasable
		{
            get { return null != BecameUnused; }
		}
        
		#endregion
	}
}
