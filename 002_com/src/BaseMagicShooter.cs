/*
 * Fires a magic effect owned by a parent magic entity at one target on a schedule. WarmUp
 * assembles the shooter's modifier from the settings found under the parent's shooter type, then
 * from the parent's card parameters and talents. It saves the result as the original, then adds
 * abilities and adjusts them. Applied modifiers with an EnemyType field widen the set of enemy
 * types the shooter accepts. Update fires whenever Time.time reaches the next fire time and stops
 * after a ShootCount limit. OnHit delivers each hit as a pooled Affect built from the shooter's
 * modifier and ability components.
 */
using System;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.firing;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;
using UnityEngine;
using com.fenbenix.td.affecting;
using com.fenbenix.td.affecting.modifiers;

public class BaseMagicShooter : GameEntity
{
	public bool							drawShootingRay = false;
	protected GameEntity		_currentTargetToShoot;
	protected float					_shootingDelay;
	/// <summary>
	/// Holds an absolute Time.time, not an interval. ResetEntity sets it to 0, so the first shot is
	/// due immediately.
	/// </summary>
	protected float					_nextFireTime;
	protected BaseMagicEntity		_parentEntity;

	[NonSerialized]
	protected EnemyBitFlags			_enemyBitFlags;

	/// <summary>
	/// Counts successful shots since the last reset; Update compares it with the ShootCount field.
	/// </summary>
	protected int _shootCount;

	public EnemyBitFlags EnemyBitFlags
	{
		get { return _enemyBitFlags; }
	}

	public GameEntity		currentTargetToShoot{ get { return _currentTargetToShoot;}				set { _currentTargetToShoot = value;}}
	public BaseMagicEntity	parentEntity{  get { return _parentEntity;}								set { _parentEntity = value;		}}

	public override void Activate()
	{
		base.Activate();
		// Resets before aiming, so the fire time and shot count start fresh for this activation.
		ResetEntity();
		if (null!= _currentTargetToShoot) { info.transform.LookAt(_currentTargetToShoot.info.transform); }
	}

	public override void Awake()
	{
		base.Awake();

		_entityType = GameEntityTypes.Magic_Shooter;
		// Subscribed once in Awake, so the enemy-type flags follow every modifier applied later,
		// including those applied in WarmUp.
		if (null != modifierComponent)
		{
			modifierComponent.onModifierApplied += onModifierApplied;
			modifierComponent.onModifierUnapplied += onModifierUnapplied;
			modifierComponent.onAllModifiersUnapplied += onAllModifiersUnapplied;
		}
	}

	public override void WarmUp()
	{
		base.WarmUp();

		if (null != parentEntity && null != modifierComponent)
		{
			ResourceManager rm = ResourceManager.Instance;
			GameEntitiesSL prefabSetting_MagicShooters = rm.MagicShooters;
			if (null == parentEntity)
			{
				Logger.LogError("ERROR: No parentEntity for shooter " + this.GetType().ToString());
			}

			if (parentEntity.shooterType == null)
			{
				Logger.LogError("ERROR: No parentEntity.shooterType for magic " + parentEntity.magicType);
			}

			// Settings are looked up by the name of the parent's shooter type.
			_geEntitySL = prefabSetting_MagicShooters.GetEntityWithName(parentEntity.shooterType.ToString());
			if (null != _geEntitySL && null != _geEntitySL.setting && null != _geEntitySL.setting.modifier)
			{
				modifierComponent.ApplyModifier(new Modifier(_geEntitySL.setting.modifier.CloneFields()), true);
			}
			else
			{
				Logger.LogWarning("WARNING: No settings for shooter " + parentEntity.shooterType.ToString());
			}

			if (null != parentEntity && parentEntity.CardItem != null)
			{
				// Card parameters derive a modifier from the current one. Every talent modifier
				// for this entity type and shooter type is added to it before it is applied.
				Modifier tower_talent_modifier = parentEntity.CardItem.Params.GetModifier(modifierComponent.currentModifier);

				ModifierSL[] talentModificator = BaseTalent.Instance.GetAllModificationTalentByEntityByName(entityType, parentEntity.shooterType);
				if (talentModificator != null)
				{
					foreach (var talent in talentModificator)
					{
						tower_talent_modifier += new Modifier(talent.CloneFields());
					}
				}

				modifierComponent.ApplyModifier(tower_talent_modifier, true);
			}

			// The snapshot is taken after settings, card and talents are applied, and before
			// abilities are added.
			modifierComponent.SaveToOriginal();

			if (null != _geEntitySL && null != _geEntitySL.setting && null != _geEntitySL.setting.abilities)
			{
				_abilityComponent.AddAbilities(_geEntitySL.setting.abilities, true);
			}

			if (null != parentEntity && parentEntity.CardItem != null)
			{
				// Each ability is replaced in place by its card-adjusted version.
				for (int i = 0; i < _abilityComponent.abilities.Count; i++)
				{
					IAbility ability = _abilityComponent.abilities[i];
					_abilityComponent.abilities[i] = parentEntity.CardItem.Params.GetAffectedAbility(ability);
				}
			}
		}
	}

	public override void ResetEntity()
	{
		base.ResetEntity();

		_nextFireTime = 0.0f;

		_shootCount = 0;
	}

	protected virtual void onModifierApplied(Modifier modifierToApply)
	{
		if (modifierToApply.HasModifierField(ModifierFieldTypes.EnemyType))
		{
			var target = modifierToApply.GetFieldByType(ModifierFieldTypes.EnemyType).bitFlag;
			_enemyBitFlags = FlagsHelper.Set(_enemyBitFlags, target);
		}
	}

	protected virtual void onModifierUnapplied(Modifier modifierToUnapply)
	{
	}

	protected virtual void onAllModifiersUnapplied()
	{
		modifierComponent.currentModifier.ResetToDefault();
	}

	public override void Deactivate()
	{
		// Only the first sound entry marked as cuttable is stopped.
		if (this._geEntitySL != null && this._geEntitySL.sfx != null) {
			foreach (GameEntitySFXSL sfx in this._geEntitySL.sfx) {
				if (sfx.ableToCut) {
					//cut FX
					AudioManager.Instance.StopEvent (sfx);
					break;
				}
			}
		}

		SetActive(false);

		_currentTargetToShoot = null;
		// Deactivating the shooter also deactivates its parent magic entity.
		parentEntity.Deactivate();
		
		base.Deactivate();
	}

	public override void Update()
	{
		if (!isActive) { return; }
		if (GameManager.Instance.currentGameState != GameStates.Play) { return; }

		if (Time.time >= _nextFireTime && null != _currentTargetToShoot)
		{
			if (this.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.ShootCount))
			{
				// With a ShootCount of 3, shots 0, 1 and 2 fire and the check before a fourth
				// deactivates the shooter. No shot is fired in that same frame.
				if (this._shootCount >= this.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.ShootCount).modValue)
				{
					Deactivate();
					return;
				}
			}

			if (Shoot(_currentTargetToShoot))
			{
				if (this._geEntitySL != null && this._geEntitySL.sfx != null) {
					foreach (GameEntitySFXSL sfx in this._geEntitySL.sfx) {
						if (sfx.eventName.Equals ("attack")) {
							sfx.relativeVolume = 0.6f;
							AudioManager.Instance.PlayEvent (sfx, this._currentTargetToShoot.info.gameObject.transform);
							break;
						}
					}
				}

				// With FireRate 2 at Time.time 10, the next shot is due at 10.5. With no nonzero
				// FireRate the fire time stays where it was, so the check can pass again on the
				// next frame.
				if (this.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRate) && this.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue != 0.0f)
				{
					this._nextFireTime = Time.time + (1.0f / this._modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue);
				}

				this._shootCount++;
			}
			else
			{
				// A refused shot leaves the shooter ready to try again on the next frame.
				_nextFireTime = Time.time;
			}
		}
	}

	public virtual void Reset()
	{
		_modifierComponent.UnapplyAllModifiers();
	}

	public virtual void OnHit(GameEntity target)
	{
		if (null != target)
		{
			// Takes an affect from the shared pool and applies it with this shooter as the source;
			// when the pool has none, the hit does nothing.
			Affect affect = GameManager.Instance.affectsPool.GetFreeObject();
			if (affect != null)
			{
				affect.InitializeAffect(modifierComponent.Clone(),abilityComponent.Clone(), 1);
				affect.Activate();
				affect.ApplyToEntityBy(target, this);
			}
		}
	}

	public virtual bool Shoot(GameEntity target)
	{
		if (!AbleShootToEnemyType(target)) { return false; }
		// Moves the shooter over the target on the ground plane while keeping its own height.
		info.transform.position = new Vector3(target.info.transform.position.x, info.transform.position.y, target.info.transform.position.z);
		parentEntity.OnShoot();
		return true;
	}


	public virtual void ShootAlgorithm(IShootable bullet)
	{}


	public virtual bool AbleShootToEnemyType(GameEntity checkTarget)
	{
		// Non-enemy targets are always accepted. Enemies must be alive, active and of a type whose
		// flag an EnemyType modifier has set.
		if (checkTarget is BaseEnemyEntity)
		{
			if (!((BaseEnemyEntity) checkTarget).isAlive || !checkTarget.isActive) { return false; }
			return FlagsHelper.IsSet(_enemyBitFlags, ((BaseEnemyEntity)checkTarget).enemyBitFlag);
		}
		return true;
	}

	public virtual void OnDrawGizmos()
	{
		if (null != _currentTargetToShoot && drawShootingRay)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawLine(info.transform.position, _currentTargetToShoot.info.transform.position);
		}
	}
}
