/*
 * Runs a tower's shooter. It tracks the enemies inside its capsule trigger, picks one of them as
 * the target, turns toward it and fires at a rate set by its modifiers. Trigger enter and exit
 * events and the late-update dead check keep the enemy list and its parallel transform list in
 * step. GetTarget and the comparers choose the target, and Update runs the fire timer and calls
 * Shoot, which subclasses can override. Modifier events resize the collider from FireRange and add
 * allowed enemy flags. WarmUp and InitWithSetting read parentTower, so it must be assigned before
 * they run.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.entities.towers;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.firing;
using Logger = com.fenbenix.td.utils.Logger;
using FlagsHelper = com.fenbenix.td.utils.FlagsHelper;

public abstract class BaseShooter : GameEntity, com.fenbenix.td.entities.enchants.IEnchantable
{
	public bool useLOS;
	public bool drawShootingRay;
	
	[System.NonSerialized] [HideInInspector] public EnemyBitFlags enemyType;
	/// <summary>
	/// Enemy kinds this shooter may track and hit. onModifierApplied only ORs bits in, and
	/// onModifierUnapplied does not clear them.
	/// </summary>
	[System.NonSerialized] protected EnemyBitFlags	_enemyBitFlags;
	/// <summary>
	/// Starts true, and Update fires only while it is true.
	/// </summary>
	protected	bool					_isOnLOS = true;
	/// <summary>
	/// Candidates in range, kept sorted by SortEnemiesByPathAndPriorityAndHealth when
	/// IsNeedToSortEnemies allows. _transformsToCheckRaycast holds their transforms and is added to
	/// and removed from alongside it.
	/// </summary>
	protected	List<BaseEnemyEntity>	_enemiesToShoot;
	protected	List<Transform>			_transformsToCheckRaycast;
	protected	BaseEnemyEntity			_currentEnemyToShoot;
	protected	Vector3					_currentTargetPoint;
	protected	Vector3					_lastTargetPoint;
	/// <summary>
	/// _shootingDelay is the time since the last shot. _nextFireTime is the interval needed before
	/// the next one, set to 1 / FireRate, so FireRate 2 gives 0.5 s.
	/// </summary>
	protected	float					_shootingDelay;
	protected	float					_nextFireTime;
	protected	CapsuleCollider			_collider;
	protected	BaseTowerEntity			_parentTower;
	protected	BaseEnchantEntity		_appliedEnchant;

	public abstract void ShootAlgorithm(IShootable bullet);

	public bool triggerStay { get; set; }

	public EnemyBitFlags EnemyBitFlags { get { return _enemyBitFlags; } }
	public List<BaseEnemyEntity> enemiesToShoot { get { return _enemiesToShoot; } }
	public Vector3 CurrentTargetPoint { get { return _currentTargetPoint; } }
	public Vector3 LastTargetPoint { get { return _lastTargetPoint; } set { _lastTargetPoint = value; } }
	public BaseEnchantEntity appliedEnchant { get { return _appliedEnchant; } set { _appliedEnchant = value; } }
	/// <summary>
	/// Uses only the first ability and gives 0 when there is none.
	/// </summary>
	public virtual float MainAbilityDPS { get { if (null != _abilityComponent && _abilityComponent.abilities.Count > 0) return _abilityComponent.abilities[0].GetAbilityDPS(_modifierComponent.currentModifier); else return 0; } }
	/// <summary>
	/// Defaults to 1 so that ShooterDPS falls back to plain damage times rate.
	/// </summary>
	public virtual float MainAbilityMultiplierDPS { get { if (null != _abilityComponent && _abilityComponent.abilities.Count > 0) return _abilityComponent.abilities[0].GetAbilityMultiplierDPS(_modifierComponent.currentModifier); else return 1; } }

	public float ShooterDPS
	{
		get
		{
			// Needs both the Health and FireRate fields. For example, Health 10, FireRate 2,
			// multiplier 1.5 and ability DPS 4 give 10*2*1.5+4 = 34.
			if (null != _modifierComponent.currentModifier && _modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Health) && _modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRate))
			{
				float dmg = _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue;
				float fireRate = _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue;
				return dmg * fireRate * MainAbilityMultiplierDPS + MainAbilityDPS;
			}
			else
				return 0;
		}
	}
        
    public override void Activate()
    {
       base.Activate();
    }

    /// <summary>
    /// Creates both enemy lists, so it must run before any trigger event, ResetEntity or Deactivate
    /// touches them.
    /// </summary>
    public override void Awake() {
        base.Awake();
        _entityType = GameEntityTypes.Shooter;

        // Without a collider on info, it searches for a CapsuleCollider under the transform and
        // adds a ProxyBehaivour on that collider's object that points back to this shooter.
        if (null == info.collider)
		{
			_collider = (CapsuleCollider) SearchForComponent(info.transform, typeof(CapsuleCollider));

            ProxyBehaivour proxy = _collider.gameObject.AddComponent<ProxyBehaivour>();
            proxy.delagateMediator = this;
        }
        else
        {
			_collider = (CapsuleCollider) info.collider;
		}

		_enemiesToShoot			= new List<BaseEnemyEntity>();
		_transformsToCheckRaycast	= new List<Transform>();

        if (null != _modifierComponent)
        {
            // регистрируемся на нотификации об изменении модификатора
		    _modifierComponent.onModifierApplied += onModifierApplied;
		    _modifierComponent.onModifierUnapplied += onModifierUnapplied;
            _modifierComponent.onAllModifiersUnapplied += onAllModifiersUnapplied;
        }
    }

	public override void WarmUp()
	{
		base.WarmUp();

		// Settings are looked up by the tower's shooterType name, so nothing below runs without a
		// parent tower and a modifier component.
		if (null != parentTower && null != _modifierComponent) // инициализируем параметры стрелка относительно типа башни
		{
			GameEntitiesSL towerShootersDatabase = ResourceManager.Instance.TowerShooters;

			if (null == parentTower) Logger.LogError("ERROR: No parentTower for shooter " + GetType());
			if (null == parentTower.shooterType) Logger.LogError("ERROR: No parentTower.shooterType for tower " + parentTower.towerType);

			_geEntitySL = towerShootersDatabase.GetEntityWithName(parentTower.shooterType.ToString());

			if (null != _geEntitySL && null != _geEntitySL.setting) InitWithSetting(_geEntitySL.setting);

			// Entry FX wins over setting FX. InitWithSetting on the line above may already have
			// filled _entityFXSL from the setting.
			if (null != _geEntitySL)
			{
				if (_geEntitySL.fx != null)
				{
					_entityFXSL = _geEntitySL.fx;
				}
				else if (_geEntitySL.setting != null && _geEntitySL.setting.fx != null)
				{
					_entityFXSL = _geEntitySL.setting.fx;
				}

				// Covers the abilities just added through InitWithSetting. Each FX is pooled,
				// given an auto destroyer, returned to the free pool and deactivated, so it is
				// preloaded before play.
				for (int i = 0; i < abilityComponent.abilities.Count; i++)
				{
					if (abilityComponent.abilities[i].settings.fx != null && !string.IsNullOrEmpty(abilityComponent.abilities[i].settings.fx.name))
					{
						GameEntity abilityFXObject = Library.instance.PoolSessionFXObjectByName(abilityComponent.abilities[i].settings.fx.name);
						
						if (null != abilityFXObject)
						{
							abilityFXObject.AddAutoDestroyer();
							Library.instance.SessionFXPool.AddFree(abilityFXObject);
							abilityFXObject.Deactivate();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Copies another entity's current modifier without its Gold field, then adds a clone of its
	/// abilities when it has any.
	/// </summary>
	public void InitWithEntity(GameEntity entity)
	{
		InitWithModifier(entity.modifierComponent.currentModifier.DeepCopyExcludeType(ModifierFieldTypes.Gold));

		if (null != entity && entity.abilityComponent.abilities.Count > 0)
		    _abilityComponent.AddAbilities(entity.abilityComponent.Clone(), true);
	}

	/// <summary>
	/// Applies the base modifier first with true, then every talent modification for this entity
	/// type and shooterType with false, each as a fresh Modifier built from cloned fields.
	/// </summary>
	public void InitWithModifier(Modifier modifier)
	{
		if (null != modifier) _modifierComponent.ApplyModifier(modifier, true);
		else Logger.LogWarning("WARNING: No settings for shooter " + parentTower.shooterType);

		ModifierSL[] allTalentModifications = BaseTalent.Instance.GetAllModificationTalentByEntityByName(entityType, parentTower.shooterType);

		if (null != allTalentModifications)
		{
			foreach (ModifierSL modification in allTalentModifications)
			{
				modifierComponent.ApplyModifier(new Modifier(modification.CloneFields()), false); 
			}
		}
	}

	/// <summary>
	/// Order matters here. Base modifier and talents come first, then the card's modifier, which is
	/// built from the resulting current modifier. After that the setting's abilities are added, and
	/// each ability is then replaced by the card's affected version, so card effects reach those
	/// abilities too.
	/// </summary>
	public void InitWithSetting(SettingSL setting)
	{
		if (null != setting && null != setting.modifier)
			InitWithModifier(new Modifier(setting.modifier.CloneFields()));
		else
			Logger.LogWarning("WARNING: No settings for shooter " + parentTower.shooterType);


		if (null != parentTower && null != parentTower.CardItem)
			modifierComponent.ApplyModifier(parentTower.CardItem.Params.GetModifier(modifierComponent.currentModifier), true);

		if (null != setting && null != setting.abilities)
			_abilityComponent.AddAbilities(setting.abilities, true);

		if (null != parentTower && null != parentTower.CardItem)
		{	
			for (int i = 0; i < _abilityComponent.abilities.Count; i++)
			{
				IAbility ability = _abilityComponent.abilities[i];
				_abilityComponent.abilities[i] = parentTower.CardItem.Params.GetAffectedAbility(ability);
			}
		}

		// Setting FX is used only when WarmUp found none.
		if (null != setting && setting.fx != null && _entityFXSL == null) _entityFXSL = setting.fx;
	}

	/// <summary>
	/// Assigning through the property makes the old target get OnLoseFocusBy. _nextFireTime 0 lets
	/// the first shot fire as soon as a target exists, and the setting is reapplied from entitySL.
	/// </summary>
	public override void ResetEntity()
	{
		base.ResetEntity();
		currentEnemyToShoot = null;
		_currentTargetPoint = Vector3.zero;
		_lastTargetPoint = Vector3.zero;
		_nextFireTime = 0;

		_enemiesToShoot.Clear();
		_enemiesToShoot.TrimExcess();
		_transformsToCheckRaycast.Clear();
		_transformsToCheckRaycast.TrimExcess();

		if (null != entitySL.setting) InitWithSetting(entitySL.setting);
	}

	/// <summary>
	/// Radius comes from the combined current modifier, not from the one just applied, and height
	/// is three times radius. For example, range 4 gives radius 4 and height 12.
	/// </summary>
	protected virtual void onModifierApplied(Modifier modifierToApply)
	{
		if (_collider != null && modifierToApply.HasModifierField(ModifierFieldTypes.FireRange))// изменяем радиус коллайдера
		{
			_collider.radius = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRange).modValue;
			_collider.height = _collider.radius * 3;
		}

		if (modifierToApply.HasModifierField(ModifierFieldTypes.EnemyType))
		{
			// Enemy type bits accumulate, since each modifier can add kinds but never removes any
			// here.
			EnemyBitFlags bitFlag = modifierToApply.GetFieldByType(ModifierFieldTypes.EnemyType).bitFlag;
			_enemyBitFlags = FlagsHelper.Set(_enemyBitFlags, bitFlag);
		}
	}

	/// <summary>
	/// Recomputes the radius from whatever remains in the current modifier. The log fires whenever
	/// the collider is missing or the removed modifier had no FireRange.
	/// </summary>
	protected virtual void onModifierUnapplied(Modifier modifierToUnapply)
	{
		if (_collider != null && modifierToUnapply.HasModifierField(ModifierFieldTypes.FireRange))
		{
			_collider.radius = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRange).modValue;
			_collider.height = _collider.radius * 3;
		}
		else
		   Logger.LogInfo("WARNING: No collider for shooter " + info.transform.name);
	}

	protected virtual void onAllModifiersUnapplied()
	{
		// Resets the current modifier to defaults before reading FireRange, so the radius falls
		// back to the default range.
		modifierComponent.currentModifier.ResetToDefault();

		if (_collider != null && modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRange))
		{
			_collider.radius = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRange).modValue;
			_collider.height = _collider.radius * 3;
		}
		else
		   Logger.LogInfo("WARNING: No collider for shooter " + info.transform.name);
	}

	public override void Deactivate()
	{
		// Notifies every listed enemy while the list still exists, since ResetEntity clears it.
		if (_enemiesToShoot.Count > 0)
		{
			for (int i = 0; i < _enemiesToShoot.Count; i++)
			{
				_enemiesToShoot[i].OnLoseFocusBy(this);
			}
		}

		ResetEntity();
		appliedEnchant = null;

		base.Deactivate();
		SetActive(false);
	}

	public override void Update()
	{
		if (!isActive)
			return;

		base.Update();

		if (GameManager.Instance.currentGameState != GameStates.Play) return;

		// With nothing in range the delay keeps climbing until it reaches or passes _nextFireTime,
		// so a waiting shooter can fire at once when an enemy enters.
		if (_enemiesToShoot.Count == 0)
		{
			if (_shootingDelay < _nextFireTime)
				_shootingDelay += Time.deltaTime;

			return;
		}

		// Retargets when there is no target, on every frame for ByAbility shooters, or when the
		// head of the sorted list is shootable, differs from the current target and has a
		// different priority.
		if (null == currentEnemyToShoot || 
			((entitySL.shootType == ShootTypes.ByAbility && _enemiesToShoot.Count > 0) ||
			(AbleShootToEnemyType(_enemiesToShoot[0]) && _enemiesToShoot[0] != currentEnemyToShoot && _enemiesToShoot[0].attackPriority != currentEnemyToShoot.attackPriority)))
		{
			GetTarget(null, null);
		}

		if (null != _currentEnemyToShoot)
		{
			// A ZoneShooter never rotates. A dead or inactive target is dropped here.
			if (currentEnemyToShoot.isAlive && currentEnemyToShoot.isActive && !(this is ZoneShooter))
			{
				Vector3 direction = currentEnemyToShoot.info.transform.position + currentEnemyToShoot.centerPoint - info.transform.position;
				Quaternion rotation = Quaternion.LookRotation(direction);
				info.transform.rotation = rotation;
			}
			else
			{
				currentEnemyToShoot = null;
				_currentTargetPoint = Vector3.zero;
			}
		}

		_shootingDelay += Time.deltaTime;

		// Once the shooter is ready to fire, LastTargetPoint is cleared, and the property setter
		// sets it again on the next target change.
		if (_shootingDelay >= _nextFireTime)
		{
			LastTargetPoint = Vector3.zero;
		}

		if (_shootingDelay >= _nextFireTime && null != currentEnemyToShoot)
		{
			if (parentTower.IsReadyToShoot)
			{
				if (_isOnLOS)
				{
					if (Shoot(currentEnemyToShoot))
					{
						// Plays only the first sfx entry whose eventName is "attack", writing 0.6
						// into that shared entry's relativeVolume each time.
						if (_geEntitySL.sfx != null)
						{
							for (int i = 0; i < _geEntitySL.sfx.Length; i++)
							{
								if (_geEntitySL.sfx[i].eventName.Equals("attack"))
								{
									_geEntitySL.sfx[i].relativeVolume = 0.6f;
									AudioManager.Instance.PlayEvent(_geEntitySL.sfx[i], gameObject.transform);
									break;
								}
							}
						}

						// A missing or zero FireRate leaves the previous interval in place instead
						// of dividing by zero.
						if (null != modifierComponent && null != modifierComponent.currentModifier && modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRate) && modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue != 0)
							_nextFireTime = 1 / modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue;

						_shootingDelay = 0;

						// ByAbility shooters drop the target after each shot, so the next
						// GetTarget can move on to an enemy without the ability's affect.
						if (entitySL.shootType == ShootTypes.ByAbility)
						{
							currentEnemyToShoot = null;
						}
					}
					else
					{
						// A refused shot clears the target and zeroes the interval, so the next
						// target can be shot without waiting.
						currentEnemyToShoot = null;
						_nextFireTime = 0;
					}	
				}
				else
				{
					currentEnemyToShoot = null;
					_currentTargetPoint = Vector3.zero;
					_nextFireTime = 0;
				}
			}
		}
    }

	public override void LateUpdate()
	{
		base.LateUpdate();

		CheckDeadTargets();
	}

	public virtual void CheckDeadTargets()
	{
		if (_enemiesToShoot.Count == 0)
		{
			return;
		}

		// Dead enemies are collected first and removed afterwards, so the list is not changed
		// while it is being iterated. Enemies that reached the finish count as dead unless they
		// are totems or portal totems.
		List<BaseEnemyEntity> deadEnemiesToShoot = new  List<BaseEnemyEntity>();

		for (int i = 0; i < _enemiesToShoot.Count; i++)
		{
			if (!_enemiesToShoot[i].isAlive || (_enemiesToShoot[i].moveComponent.hasReachedFinish && !_enemiesToShoot[i].isTotem && !_enemiesToShoot[i].isPortalTotem))
				deadEnemiesToShoot.Add(_enemiesToShoot[i]);
		}

		for (int i = 0; i < deadEnemiesToShoot.Count; i++)
		{
			RemoveFromShootList(deadEnemiesToShoot[i]);
		}

		// Re-sorts only when something was removed and enemies remain.
		if (deadEnemiesToShoot.Count != 0 && _enemiesToShoot.Count != 0 && IsNeedToSortEnemies)
		{
			_enemiesToShoot.Sort(SortEnemiesByPathAndPriorityAndHealth);
		}

		deadEnemiesToShoot.Clear();
		deadEnemiesToShoot.TrimExcess();
	}

	public virtual void Reset()
	{
		// Unapplying all modifiers raises onAllModifiersUnapplied, which resets the collider
		// radius. The lists are cleared only when the enemy list is non-empty.
		_modifierComponent.UnapplyAllModifiers();

		if (_enemiesToShoot != null && _enemiesToShoot.Count > 0)
		{
			_enemiesToShoot.Clear();
			_enemiesToShoot.TrimExcess();
			_transformsToCheckRaycast.Clear();
			_transformsToCheckRaycast.TrimExcess();
		}

		currentEnemyToShoot = null;
	}

	public override void OnTriggerEnter(Collider collider)
	{
		base.OnTriggerEnter(collider);
		BaseEnemyEntity enemyToAdd = collider.transform.GetComponent<BaseEnemyEntity>();

		// AbleAddEnemyType also rejects colliders that have no BaseEnemyEntity. Repeated enter
		// events for a listed enemy are ignored.
		if (!AbleAddEnemyType(enemyToAdd))
			return;

		if (!_enemiesToShoot.Contains(enemyToAdd))
		{
			_enemiesToShoot.Add(enemyToAdd);
			_transformsToCheckRaycast.Add(enemyToAdd.info.transform);

			if (IsNeedToSortEnemies)
				_enemiesToShoot.Sort(SortEnemiesByPathAndPriorityAndHealth);

			GetTarget(enemyToAdd, null);
		}
	}

	/// <summary>
	/// With a candidate, it switches only when a target exists and the candidate has a strictly
	/// higher attackPriority. With no current target, nothing is picked here, and Update's
	/// null-target check calls the scan form on a later frame. With null, it sorts and takes the
	/// first shootable enemy in list order.
	/// </summary>
	protected void GetTarget(BaseEnemyEntity targetToCheck, BaseEnemyEntity currentToCheck)
	{
		if (null != targetToCheck)
		{
			if (AbleShootToEnemyType(targetToCheck))
			{
				if (currentEnemyToShoot != null && targetToCheck.attackPriority > currentEnemyToShoot.attackPriority)
				{
					if (currentEnemyToShoot != targetToCheck)
					{
						// Switching targets marks the tower not ready to shoot.
						parentTower.IsReadyToShoot = false;
					}

					currentEnemyToShoot = targetToCheck;
				}
				else if (entitySL.shootType == ShootTypes.ByAbility)
				{
					currentEnemyToShoot = null;
				}
			}
		}
		else
		{
			if (_enemiesToShoot != null && _enemiesToShoot.Count > 0)
			{
				if (IsNeedToSortEnemies)
					_enemiesToShoot.Sort(SortEnemiesByPathAndPriorityAndHealth);//присортировка ближайшего на пути следования по приоритетности атаки

				for (int i = 0; i < _enemiesToShoot.Count; i++)
				{
					if (AbleShootToEnemyType(_enemiesToShoot[i]))
					{
						if (currentEnemyToShoot != null)
						{
							if (currentEnemyToShoot.attackPriority < _enemiesToShoot[i].attackPriority)
								currentEnemyToShoot = _enemiesToShoot[i];
						}
						else
						{
							parentTower.IsReadyToShoot = false;
							currentEnemyToShoot = _enemiesToShoot[i];
						}

						// ByAbility shooters skip enemies that already carry the first ability's
						// affect. Since the assignment above happens before continue, the enemy
						// chosen before a skip stays the target if no later one qualifies.
						if (entitySL.shootType == ShootTypes.ByAbility && abilityComponent.abilities != null && abilityComponent.abilities.Count > 0) 
						{
							AbilityTypes ability = abilityComponent.abilities[0].AbilityType;

							if (_enemiesToShoot[i].GetAffectWithAbilityType(ability) != null)
								continue;

							if (currentEnemyToShoot.attackPriority <= _enemiesToShoot[i].attackPriority)
								currentEnemyToShoot = _enemiesToShoot[i];

							break;
						}

						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Lower Health sorts first.
	/// </summary>
	private int SortEnemiesByHealth(BaseEnemyEntity A, BaseEnemyEntity B)
	{
		ModifierComponent modA = A.modifierComponent;
		ModifierComponent modB = B.modifierComponent;
		float dmgA = modA.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue;
		float dmgB = modB.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue;
		
		if (dmgA < dmgB) return -1;
		else if (dmgA > dmgB) return 1;
		
		return 0;
	}

	/// <summary>
	/// A higher TargetCheckpointIndex sorts first. On a tie, fewer nodes to the checkpoint sorts
	/// first, then lower health. Both move components must be MoveByPathComponent.
	/// </summary>
	private int SortEnemiesByPath(BaseEnemyEntity A, BaseEnemyEntity B)
	{
		MoveByPathComponent moveA = (MoveByPathComponent) A.moveComponent;
		MoveByPathComponent moveB = (MoveByPathComponent) B.moveComponent;
		if (moveA.TargetCheckpointIndex > moveB.TargetCheckpointIndex) return -1;
		else if (moveA.TargetCheckpointIndex < moveB.TargetCheckpointIndex) return 1;
		else
		{
			int nodesCountToCheckpointA = moveA.NodesCountToCheckpoint(); 
			int nodesCountToCheckpointB = moveB.NodesCountToCheckpoint();
			
			if (nodesCountToCheckpointA > nodesCountToCheckpointB) return 1;
			else if (nodesCountToCheckpointB > nodesCountToCheckpointA) return -1;
			else
				return SortEnemiesByHealth(A, B);
		}
	}

	private int SortEnemiesByDistance (BaseEnemyEntity A, BaseEnemyEntity B)
	{
		float disA = (A.info.transform.position - info.transform.position).sqrMagnitude; 
		float disB = (B.info.transform.position - info.transform.position).sqrMagnitude;
		
		if (disB > disA) return 1;
		else if (disB < disA) return -1; 
		else return SortEnemiesByHealth(A, B);
	}

	private int SortEnemiesByPathAndPriority(BaseEnemyEntity A, BaseEnemyEntity B)
	{
		int aIsCarrying = Convert.ToInt16(A.isCarryingPrime);
		int bIsCarrying = Convert.ToInt16(B.isCarryingPrime);

		if (bIsCarrying > aIsCarrying) return 1;
		if (bIsCarrying < aIsCarrying) return -1;
		if (A.attackPriority < B.attackPriority) return 1; 
		if (A.attackPriority > B.attackPriority) return -1;
		if (A.isTotem && B.isTotem) return 0;
		return SortEnemiesByPath(A, B);
	}

	/// <summary>
	/// Prime carriers come first, then higher attackPriority. Two totems are ordered by transform
	/// name, and everything else by path. For example, A with priority 2 against B with priority 1
	/// returns -1, so A leads.
	/// </summary>
	private int SortEnemiesByPathAndPriorityAndHealth(BaseEnemyEntity A, BaseEnemyEntity B)
	{
		int aIsCarrying = Convert.ToInt16(A.isCarryingPrime);
		int bIsCarrying = Convert.ToInt16(B.isCarryingPrime);
		
		if (bIsCarrying > aIsCarrying) return 1;
		if (bIsCarrying < aIsCarrying) return -1;
		if (A.attackPriority < B.attackPriority) return 1; 
		if (A.attackPriority > B.attackPriority) return -1;
		if (A.isTotem && B.isTotem) return string.Compare(A.info.transform.name, B.info.transform.name);
		return SortEnemiesByPath(A, B);
	}

	/// <summary>
	/// The enemy is told it lost focus even if it was never listed.
	/// </summary>
	public override void OnTriggerExit(Collider collider)
	{
		base.OnTriggerExit(collider);
		BaseEnemyEntity enemyToRemove = collider.transform.GetComponent<BaseEnemyEntity>();

		if (enemyToRemove != null)
		{
			RemoveFromShootList(enemyToRemove);

			if (IsNeedToSortEnemies)
				_enemiesToShoot.Sort(SortEnemiesByPathAndPriorityAndHealth);

			enemyToRemove.OnLoseFocusBy(this);
		}
	}

	/// <summary>
	/// Moves the enemy to the end of the list and drops it as the target if it was one. The
	/// transform list is left unchanged.
	/// </summary>
	protected virtual void PushToEnd(BaseEnemyEntity enemyToPush)
	{
		if (_enemiesToShoot != null && _enemiesToShoot.Contains(enemyToPush))
		{
			if (enemyToPush == currentEnemyToShoot)
			{
				currentEnemyToShoot = null;
				_currentTargetPoint = Vector3.zero;
			}
			
			_enemiesToShoot.Remove(enemyToPush);
			_enemiesToShoot.Add(enemyToPush);
		}
	}

	protected void RemoveFromShootList(BaseEnemyEntity enemyToRemove)
	{
		if (_enemiesToShoot != null && _enemiesToShoot.Contains(enemyToRemove))
		{
			// Clearing through the property notifies the enemy before it leaves the list.
			if (enemyToRemove == currentEnemyToShoot)
			{
				currentEnemyToShoot = null;
				_currentTargetPoint = Vector3.zero;
			}

			_enemiesToShoot.Remove(enemyToRemove);
			_transformsToCheckRaycast.Remove(enemyToRemove.info.transform);
		}
	}

	/// <summary>
	/// Takes a pooled Affect, fills it with clones of this shooter's modifiers and abilities, and
	/// applies it to the target with this shooter as the source. An empty pool means no effect is
	/// applied.
	/// </summary>
	public virtual void OnHit(BaseEnemyEntity target)
	{
		if (null != target && null != target.modifierComponent && target.isActive &&
			null != _modifierComponent && null != _modifierComponent.currentModifier)
		{
			Affect affect = GameManager.Instance.affectsPool.GetFreeObject();
			if (null != affect)
			{
				affect.InitializeAffect(modifierComponent.Clone(), abilityComponent.Clone(entityType, false), 1);
				affect.Activate();
				affect.ApplyToEntityBy(target, this);
			}
		}
	}

	/// <summary>
	/// The base check only confirms the target is hittable and tells the tower it shot. Returning
	/// true makes Update restart the fire timer.
	/// </summary>
	public virtual bool Shoot(BaseEnemyEntity target)
	{
		if (!AbleShootToEnemyType(target))
			return false;

		parentTower.OnShoot();
		return true;
	}

	public virtual bool Shoot(BaseBulletEntity bullet)
	{
		if (null == bullet)
			return false;
		// The bullet must have a target that passes the same check.
		if (null == bullet.currentTarget || !AbleShootToEnemyType(bullet.currentTarget as BaseEnemyEntity))
			return false;

		parentTower.OnShoot();
		return true;
	}

	public bool AbleToApplyEnchantWithType(Cards enchantType)
	{
		// An enchant is allowed only on an interactive tower, and only when none is applied or the
		// applied one has a different type.
		if (!_parentTower.Interactive) return false;
		if (_appliedEnchant == null) return true;
		return _appliedEnchant.enchantType != enchantType;
	}

	public bool AbleToApplyEnchant(BaseEnchantEntity enchant)
	{
		if (!_parentTower.Interactive) return false;
		if (_appliedEnchant == null) return true;
		return _appliedEnchant.enchantType != enchant.enchantType;
	}

	/// <summary>
	/// Invisible enemies are refused unless they are also flagged Antistealth. After that, the
	/// enemy's flag must be set in _enemyBitFlags as FlagsHelper.IsSet judges it.
	/// </summary>
	public virtual bool AbleShootToEnemyType(BaseEnemyEntity checkTarget)
	{
		if (null == checkTarget) return false;
		if (!checkTarget.isAlive || !checkTarget.isActive) return false;

		if (FlagsHelper.IsSet(checkTarget.enemyBitFlag, EnemyBitFlags.Invisible) && !FlagsHelper.IsSet(checkTarget.enemyBitFlag, EnemyBitFlags.Antistealth))
			return false;

		return FlagsHelper.IsSet(_enemyBitFlags, checkTarget.enemyBitFlag);
	}

	/// <summary>
	/// Unlike the shoot check, this ignores isActive and invisibility, so such enemies are still
	/// tracked and may become targets later. Non-totems at the finish and all portal totems are
	/// refused.
	/// </summary>
	public virtual bool AbleAddEnemyType(BaseEnemyEntity checkTarget)
	{
		if (null == checkTarget) return false;
		if (!checkTarget.isAlive || (checkTarget.moveComponent.hasReachedFinish && !checkTarget.isTotem)) return false;

		if (checkTarget.isPortalTotem) return false;

		return FlagsHelper.IsSet(_enemyBitFlags, checkTarget.enemyBitFlag);
	}

	protected virtual bool CheckLOS(BaseEnemyEntity checkTarget)
	{	
		if (null != checkTarget)
		{
			Ray ray;
			// Aims at the enemy's x and z. The height is the current path node's y plus the mesh
			// offset y plus the bounds height, minus half that height; a bounds height of 100 or
			// more adds nothing. For example, height 2 gives node y + offset + 1.
			if (((MoveByPathComponent) checkTarget.moveComponent).CurrentNode != null)
			{
				ray = new Ray(info.transform.position, new Vector3(checkTarget.info.transform.position.x, ((MoveByPathComponent) checkTarget.moveComponent).CurrentNode.Value.info.transform.position.y + checkTarget.moveComponent.meshOffsetVector.y + (checkTarget.info.bounds.size.y < 100 ? checkTarget.info.bounds.size.y : 0) - checkTarget.info.bounds.size.y*0.5f, checkTarget.info.transform.position.z) - info.transform.position);
			}
			else
				ray = new Ray(info.transform.position, checkTarget.info.transform.position + checkTarget.moveComponent.meshOffsetVector - info.transform.position);

			// The two layer bits are added, so the ray can hit enemies or tiles.
			LayerMask layerMask = 1 << LayerMask.NameToLayer(Constants.ENEMIES_LAYER);
			layerMask += (1 << (LayerMask.NameToLayer(Constants.TILES_LAYER)));

			RaycastHit hit;
			// The ray reaches only as far as the collider radius. The result is true only when the
			// first hit is a tracked enemy's transform, and a null target counts as clear.
			if (Physics.Raycast(ray, out hit, _collider.radius, layerMask))
			{
				return _transformsToCheckRaycast.Contains(hit.transform);
			}
				
			return false;
		}

		return true;
	}

	public virtual void OnDrawGizmos()
	{
		if (null != currentEnemyToShoot && drawShootingRay)
		{
			// Yellow means line of sight, red means blocked.
			if (_isOnLOS)
				Gizmos.color = Color.yellow;
			else
				Gizmos.color = Color.red;

			Gizmos.DrawLine(info.transform.position, new Vector3(currentEnemyToShoot.info.transform.position.x, ((MoveByPathComponent) currentEnemyToShoot.moveComponent).CurrentNode.Value.info.transform.position.y + _currentEnemyToShoot.info.collider.bounds.size.y - _currentEnemyToShoot.info.bounds.extents.y, _currentEnemyToShoot.info.transform.position.z));
		}
	}

	public virtual BaseEnemyEntity currentEnemyToShoot
	{
		get { return _currentEnemyToShoot; }
		// Replacing a target tells the old one it lost focus. LastTargetPoint is set to the new
		// target's position, or to zero when it is cleared.
		set { 
			if (value != _currentEnemyToShoot && null != _currentEnemyToShoot)
				_currentEnemyToShoot.OnLoseFocusBy(this);

			_currentEnemyToShoot = value;

			if (null != _currentEnemyToShoot)
				LastTargetPoint = _currentEnemyToShoot.info.transform.position;
			else
				LastTargetPoint = Vector3.zero;
		}
	}

	public bool isOnLOS { get { return _isOnLOS; } }
	public BaseTowerEntity parentTower { get { return _parentTower; } set { _parentTower = value; } }

	/// <summary>
	/// False for an empty list, or when every enemy shares one priority and the first is a totem.
	/// For example, two non-totems with equal priority still return true, because of the totem
	/// check below the loop.
	/// </summary>
	public bool IsNeedToSortEnemies
	{
		get
		{
			if (null != _enemiesToShoot && _enemiesToShoot.Count > 0)
			{
				int attackPriority = _enemiesToShoot[0].attackPriority;

				for (int i = 0; i < _enemiesToShoot.Count; i++)
				{
					if (attackPriority != _enemiesToShoot[i].attackPriority)
						return true;
				}

				if (!_enemiesToShoot[0].isTotem)
					return true;
			}

			return false;
		}
	}
}
