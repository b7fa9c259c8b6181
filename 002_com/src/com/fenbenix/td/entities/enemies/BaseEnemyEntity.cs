/*
 * Runs a tower-defense creep: it loads base stats and abilities from resource settings, adds
 * talent, wave and difficulty modifiers on top, turns modifier changes into health-bar updates,
 * death, move speed and animation state, and reports its end to the wave and session state. Awake
 * links components and subscribes to modifier events, and WarmUp reads the creep's settings by
 * creepType. Activate rebuilds the entity each time it is reused, calling InitWithWave to re-apply
 * settings. Die does the kill bookkeeping, rewards and effects; when the death animation finishes,
 * Disappear calls Deactivate. The small Enemy class at the end only holds data.
 */
using UnityEngine;
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.ai;
using com.fenbenix.td.map;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.utils.render;
using FlagsHelper = com.fenbenix.td.utils.FlagsHelper;

/// <summary>
/// _isDead and _currentState together gate the creep's life cycle: Die sets _isDead, the Death
/// state locks the currentState setter, and Activate and Deactivate undo both so the instance can
/// be reused.
/// </summary>
public class BaseEnemyEntity : GameEntity, com.fenbenix.td.core.IMediatable, com.fenbenix.td.entities.enemies.IKillable, com.fenbenix.td.utils.pool.IReusable
{
    #region pre-fabry
    /// <summary>
    /// Components are looked up only when not already assigned, so values set beforehand are kept.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        _entityType = GameEntityTypes.Creep;
        // The centre offset is half the bounds height; for example, bounds extents.y of 0.8 gives
        // (0, 0.8, 0).
        _centerPoint = new Vector3(0,info.bounds.extents.y,0);
        
			
		if(null == _healthBarComponent)
		{		
			_healthBarComponent = LookupComponentByType<HealthBarComponent>() as HealthBarComponent;
		}
		
		if(null != _modifierComponent)
		{
			// From here on, every modifier applied to or removed from this creep reaches
			// onModifierApplied or onModifierUnapplied; this class subscribes only in Awake.
			_modifierComponent.onModifierApplied += onModifierApplied;
			_modifierComponent.onModifierUnapplied += onModifierUnapplied;
		}
		
		if(null == _moveComponent)
		{
			_moveComponent = LookupComponentByType<MoveByPathComponent>() as MoveByPathComponent;
		}
		
		if(null != info.model)
		{
			// Saved so Deactivate can put the model back where it started, after animations have
			// moved it.
			_defaultLocalPosition = info.model.localPosition;
		}
        primeContainer = SearchForGameObject(info.transform, "PrimePoint");
        if(null != animatorComponent && animatorComponent.HasAnimation(AnimationNames.Spawn))
        {
            MeshAnimation animation = animatorComponent.GetAnimation(AnimationNames.Spawn);
            if(null != animation)
            {
                // When the spawn clip ends, SpawnAnimAnimationEnded switches creeps that cannot
                // move to Idle.
                animation.onAnimationDidFinish.Add(AnimationNames.Spawn, new MeshAnimation.OnAnimationDidFinishDelegate(SpawnAnimAnimationEnded));
            }
        }

    }

    public override void LateUpdate()
    {
        // Relies on enum order: Action1 and every later state lock movement each frame, before the
        // base LateUpdate runs.
        if(currentState >= AnimationStates.Action1)
        {
            _moveComponent.isAbleToMove = false;
        }
        base.LateUpdate();
    }

	/// <summary>
	/// Reads this creep type's settings once; if no entry matches creepType, every step below is
	/// skipped.
	/// </summary>
	public override void WarmUp ()
	{
		base.WarmUp ();
		GameEntitiesSL sc=ResourceManager.Instance.Creeps;
		_geEntitySL = sc.GetEntityWithName(creepType);

        if (_geEntitySL != null)
        {
            if (null != _modifierComponent)
            {
                if (_geEntitySL != null && _geEntitySL.setting != null)
                {
                    // The second argument is true here, while talent and wave modifiers elsewhere
                    // pass false.
                    this.modifierComponent.ApplyModifier(new Modifier(_geEntitySL.setting.modifier.CloneFields()), true);
                    this.modifierComponent.currentModifier.parentComponent = this.modifierComponent;
                }
            }
            if (this.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.EnemyType))
            {
                // SetBitType ORs the flag in, so any flags already set stay set.
                this.SetBitType(this.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.EnemyType).bitFlag);
            }
            if (this.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.EnemyType))
            {
                ModifierField field = this.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.EnemyType);
                if (field.damageTypes != null)
                {
                    if (field.damageTypes.Length > 0)
                    {
                        // Each damage type listed on the EnemyType field adds its bit to the
                        // damage flags.
                        for (int i = 0; i < field.damageTypes.Length; i++)
                        {
                            DamageTypeSL damageType = field.damageTypes[i];
                            this.SetDamageBitType(damageType.type);
                        }
                    }
                }

            }

            if (_geEntitySL != null && _geEntitySL.setting != null && _geEntitySL.setting.abilities != null)
            {
                abilityComponent.AddAbilities(_geEntitySL.setting.abilities, true);
            }

            this.modifierComponent.currentModifier.parentComponent = this.modifierComponent;
            if (this.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.AttackPriority))
            {
                // The float modValue is truncated to an int, so 2.7 becomes 2.
                this._attackPriority = (int)this.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.AttackPriority).modValue;
            }

            if (_geEntitySL != null)
                if (_geEntitySL.fx != null)
                    _entityFXSL = _geEntitySL.fx;

            // For each ability whose settings name an fx, one effect instance is created, given an
            // auto destroyer, put on the session pool's free list and deactivated, so the pool
            // already holds one before the ability first fires.
            for (int i = 0; i < abilityComponent.abilities.Count; i++)
            {
                if (abilityComponent.abilities[i].settings.fx != null && !string.IsNullOrEmpty(abilityComponent.abilities[i].settings.fx.name))
                {
                    GameEntity ab_effect = Library.instance.PoolSessionFXObjectByName(abilityComponent.abilities[i].settings.fx.name);
                    if (ab_effect != null)
                    {
                        ab_effect.AddAutoDestroyer();
                        Library.instance.SessionFXPool.AddFree(ab_effect);
                        ab_effect.Deactivate();
                    }
                }
            }
            ModifierField primeField = this.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Prime);
            if (primeField != null)
                this._primeCapacity = Mathf.Abs((int)primeField.modValue);
        }
	}
	
	/// <summary>
	/// Rebuilds the modifier from settings, then layers this entity's talent modifiers on top, then
	/// saves the result as the default. Only InitWithWave calls it, and only when the wave carries
	/// a modifier.
	/// </summary>
	private void InitFromSettings()
	{
        if (_geEntitySL != null)
        {
            if (null != _modifierComponent)
            {
                if (_geEntitySL != null && _geEntitySL.setting != null)
                {
                    this.modifierComponent.ApplyModifier(new Modifier(_geEntitySL.setting.modifier.CloneFields()), true);
                    this.modifierComponent.currentModifier.parentComponent = this.modifierComponent;
                }
            }

            if (this.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.EnemyType))
            {
                this.SetBitType(this.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.EnemyType).bitFlag);
            }

            // Talent modifiers are applied in array order with false as the second argument; a
            // null result means no talents.
            ModifierSL[] talModls = BaseTalent.Instance.getAllModificationTalentByEntity(this);
            if (talModls != null)
                for (int i = 0; i < talModls.Length; i++)
                {
                    this.modifierComponent.ApplyModifier(new Modifier(talModls[i].CloneFields()), false);
                }
            // After SaveToDefault, the current values become the defaults; onModifierApplied
            // divides health by defaultValue, so this sets the 100% health mark.
            this.modifierComponent.currentModifier.SaveToDefault();
        }
	}
	
	public string creepType
	{
		get { return _creepType; }
		set { _creepType = value; }
	}
	#endregion

	
	#region ABSTRACT INTERFACE
	
	/// <summary>
	/// Raised from Die after _isDead is set and before the kill is reported to the wave.
	/// </summary>
	public event System.EventHandler onDie;
	
	public HealthBarComponent healthBarComponent
	{
		get { return _healthBarComponent; }
		set { _healthBarComponent = value; }
	}
	
	/// <summary>
	/// NGUI's click on the creep: the deck's chosen spell is cast at it.
	/// </summary>
	void OnClick()
	{
		// Does nothing when no MapManager instance exists.
		if (null != MapManager.Instance)
			MapManager.Instance.UseSelectedCard(this);
	}

	public bool isAlive
	{
		get { return !_isDead; }
	}
	
	public MoveComponent moveComponent
	{
		get { return _moveComponent; }
		set { _moveComponent = value; }
	}
	
	public Vector3 centerPoint
	{
		get { return _centerPoint; }
	}
	
	/// <summary>
	/// Once the state is Death, the setter ignores every new value, so later speed changes cannot
	/// replace the death animation. Deactivate writes the field directly to None to lift the lock.
	/// The animation changes only while the entity is active.
	/// </summary>
	public AnimationStates currentState
	{
		get { return _currentState; }
		set 
		{ 
			if (_currentState == AnimationStates.Death)
			{
				return;
			}
			
			_currentState = value; 
			if(isActive)
			{
				OnStateChanged(); 	
			}
		}
	}
	
	public EnemyBitFlags enemyBitFlag
	{
		get{return _enemyBitFlag;}
		set{_enemyBitFlag = value;}
	}

    public DamageTypeBitFlags enemyDamageBitFlag
    {
        get { return _enemyDamageBitFlag; }
        set { _enemyDamageBitFlag = value; }
    }

    public int attackPriority
    {
        get { return _attackPriority; }
    }

	protected AnimationStates _currentState;	
	
	[System.NonSerialized]
	protected EnemyBitFlags _enemyBitFlag;

    [System.NonSerialized]
    protected DamageTypeBitFlags _enemyDamageBitFlag;
	
	/// <summary>
	/// Set by Die, cleared by Activate and the Spawn methods; AddToKillList reads it to tell a kill
	/// from a creep that reached the finish.
	/// </summary>
	protected bool _isDead;
	
    protected int _attackPriority;
	protected string _creepType;
	protected HealthBarComponent _healthBarComponent;
	protected MoveComponent _moveComponent;	
	protected Vector3 _centerPoint;
	public WaveState waveState;
	protected Wave _spawnerWave;
	private Vector3 _defaultLocalPosition;
    /// <summary>
    /// Added again after every Activate clears the ability list.
    /// </summary>
    public AbilitySL[] onspawnAbilities;
	#endregion
	
	public event System.EventHandler onDeathAnimationDone;
	/// <summary>
	/// This count, not _isCarryingPrime, is what isCarryingPrime returns.
	/// </summary>
	private int _capturedPrimeCount = 0;
	private bool _isCarryingPrime;
    [HideInInspector]
    public Transform primeContainer;
    int _primeCapacity = 1;
    
	public int CapturedPrimeCount { get { return _capturedPrimeCount; } }

    /// <summary>
    /// Setting true adds one prime only while isAbleToCapturePrime holds; setting false takes one
    /// away. For example, with capacity 2, the first true gives 1 and the creep keeps its path; the
    /// second gives 2, which reaches capacity and sends the creep toward the last checkpoint.
    /// </summary>
    public bool isCarryingPrime
    {
        get
        {
            return _capturedPrimeCount > 0;
        }

        set
        {
            _isCarryingPrime = value;
            if (_isCarryingPrime)
            {
                if (isAbleToCapturePrime)
                {
                    _capturedPrimeCount++;
                    if (null != _moveComponent && _capturedPrimeCount >= _primeCapacity)
                    {
                        MoveByPathComponent mbpc = (MoveByPathComponent)_moveComponent;
                        // Re-routes only when the creep is not already heading to the last
                        // checkpoint: the path restarts from the current node and position toward
                        // the final index, and movement is allowed again.
                        if (mbpc.TargetCheckpointIndex < mbpc.CheckpointNodes.Length - 1)
                        {
                            mbpc.currentPosition = mbpc.transform.position;
                            mbpc.InitPath(mbpc.CheckpointNodes, mbpc.CheckpointNodes.Length - 1, mbpc.CurrentNode);
                            mbpc.Reset();
                            mbpc.isAbleToMove = true;
                        }
                    }
                }
            }
            else
            {
                _capturedPrimeCount--;
            }
        }
    }

    /// <summary>
    /// A creep can take a prime only while alive, below capacity, and neither a totem nor a portal
    /// totem.
    /// </summary>
    public bool isAbleToCapturePrime
    {
        get
        {
            return isAlive && CapturedPrimeCount < _primeCapacity && !isTotem && !isPortalTotem;
        }
    }

    public bool isPortalTotem
    {
        get
        {
            return (this is PortalEnemyEntity);
        }
    }
    
    /// <summary>
    /// A creep counts as a totem while its target checkpoint index is still 0. This casts
    /// moveComponent to MoveByPathComponent.
    /// </summary>
    public bool isTotem
	{
        get
        {
            return (((MoveByPathComponent)moveComponent).TargetCheckpointIndex) == 0;
        }
	}
	
	/// <summary>
	/// Runs on each reuse. The order is base reset, type flags, modifier rebuild through
	/// InitWithWave, health bar, animations, clearing the old affects and abilities, adding the new
	/// abilities, then resetting the prime and death flags and the material colours.
	/// </summary>
	public override void Activate ()
	{
		base.Activate ();
		ResetEntity ();		
        if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.EnemyType))
		{
			SetBitType(modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.EnemyType).bitFlag);
		}

        if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.EnemyType))
        {
            ModifierField field = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.EnemyType);
            if (field.damageTypes != null)
            {
                if (field.damageTypes.Length > 0)
                {
                    for (int i = 0; i < field.damageTypes.Length; i++)
                    {
                        DamageTypeSL damageType = field.damageTypes[i];
                        SetDamageBitType(damageType.type);
                    }
                }
            }
        }
		
		InitWithWave();
		
		if(null != _healthBarComponent)
		{
			_healthBarComponent.Activate ();
		}
		
		AnimatorComponent animator = LookupComponentByType<AnimatorComponent>() as AnimatorComponent;
		if(null != animator)
		{
			animator.StopAnimations();

			MeshAnimation deadAnimation = animator.GetAnimation(AnimationNames.Death);
			if(null != deadAnimation)
			{
				// Activate runs on every reuse, so the key check keeps the Death callback from
				// being added a second time.
				if( null != deadAnimation.onAnimationDidFinish && 
				    false == deadAnimation.onAnimationDidFinish.ContainsKey(AnimationNames.Death) )
				{
					deadAnimation.onAnimationDidFinish.Add(AnimationNames.Death, Disappear);
				}
			}

            if (animator.HasAnimation(AnimationNames.Spawn))
            {
                animator.PlayAnimation(AnimationNames.Spawn);
            }
            else
            {
                // Without a spawn clip, the clip for the current state starts at a random offset
                // in [0, 1).
                animator.PlayAnimationWithOffset(animator.GetAnimationFromState(currentState), (float)new System.Random().NextDouble());
            }
		}
		
        // Affects from the previous life are deactivated and the list is cleared, so no effect
        // carries over.
        for(int i = 0, nCount = Affects.Count; i < nCount; i++)
        {
            Affects[i].Deactivate();
        }
        Affects.Clear();
		abilityComponent.RemoveAllAbilities();

        if (onspawnAbilities != null)
        {
            abilityComponent.AddAbilities(onspawnAbilities, false);
        }

		if (_geEntitySL != null && _geEntitySL.setting != null && _geEntitySL.setting.abilities != null && _geEntitySL.setting.abilities.Length>0)
		{
			// Settings abilities reach the creep through a pooled Affect that carries an empty
			// Modifier, with the creep as both source and target; if the pool has no free Affect,
			// this step is skipped.
			Affect affect = GameManager.Instance.affectsPool.GetFreeObject();
			if(null != affect)
			{
				affect.InitializeAffect(new Modifier(), _geEntitySL.setting.GetCloneAbilities(), 1);
				affect.info.transform.position = info.transform.position;
				affect.Activate();
				affect.ApplyToEntityBy(this,this);
			}

		}
		
        _isCarryingPrime = false;
		_capturedPrimeCount = 0;
		_isDead = false;

        // reset color for shader that use tint effect
        if (null != info.skinnedRenderer)
        {
            for (int materialIndex = 0; materialIndex < info.renderer.materials.Length; ++materialIndex)
            {
                if (info.renderer.materials[materialIndex].HasProperty("_Color"))
                {
                    info.renderer.materials[materialIndex].SetColor("_Color", Color.white);
                }
            }
            // set alpha to 1, because it's for shader in tower building fx
            foreach (Material mat in info.skinnedRenderer.materials)
            {
                if (mat.HasProperty("_Color"))
                {
                    Color modifiedColor = mat.GetColor("_Color");
                    modifiedColor.a = 1f;
                    mat.SetColor("_Color", modifiedColor);
                }
            }
        }		
	}
	
	public override void Deactivate ()
	{		
		if(null != animatorComponent)
		{
			animatorComponent.StopAnimations();
		}
		
		if(null != onDeathAnimationDone)
		{
			onDeathAnimationDone(this,EventArgs.Empty);
		}
		onDeathAnimationDone = null;
		
		if(null != info.model)
		{		
			info.model.localPosition = _defaultLocalPosition;	
		}
		
		DeactivateAllAffects();
		SetActive( false );		
		_currentState = AnimationStates.None;
		base.Deactivate();
	}
	
	private delegate void AnimationCompleted();

	/// <summary>
	/// Registered in Activate as the callback for the end of the Death clip.
	/// </summary>
	private void Disappear()
	{
		if(null != animatorComponent)
		{	
			animatorComponent.StopAnimations();
		}
		
		Deactivate();
	}
    #region add to killList

    /// <summary>
    /// With a waveState, the creep is reported to the wave as killed when _isDead is set, and as
    /// reaching the finish when it is not. Without a waveState, it is counted as a totem kill. A
    /// null creepType is reported as "error".
    /// </summary>
    public void AddToKillList()
	{
		if(null == _creepType)
		{
			_creepType = "error";
		}
		
		if(null != waveState)
		{
			// Save creep time of dead to possible replace creep with it
			if (abilityComponent.HasAbilityWithType(AbilityTypes.Transporter))
			{
				// A Transporter adds its spawnEnemyCount to the wave total before the report; for
				// example, 3 raises a total of 20 to 23.
				int spawnEnemyCount = abilityComponent.GetAbilityWithType(AbilityTypes.Transporter).settings.spawnEnemyCount;
				waveState.totalCreepsCount += spawnEnemyCount;
			}
			
			if(_isDead)
			{
				WavesManager.Instance.AddCreepKillList(waveState, this);
			}
			else 
			{
				WavesManager.Instance.AddCreepReachedFinish(waveState, this);
			}
			
			if(null != GameManager.Instance.SessionState)
			{
				GameManager.Instance.SessionState.CreepKilled(_creepType);
			}
		}
		else 
		{
			if(null != GameManager.Instance.SessionState)
			{
				GameManager.Instance.SessionState.TotemKilled(_creepType);
			}
		}
	}

	#endregion
	#region GameLogic interface
	
	/// <summary>
	/// Repeat calls return at once. The order matters: onDie and the kill report run before
	/// currentState becomes Death, and the reward and death FX come last.
	/// </summary>
	public void Die ()
	{
		if (_isDead)
		{
			return;
		}

		_isDead = true;
		
		if(isTotem)
		{
			ClearUpAffects();
		}
			
		if(null != onDie)
		{
			onDie(this,EventArgs.Empty);
		}

		AddToKillList();

        if (entitySL != null)
        {
            if (entitySL.entityEvents != null)
            {
                if (entitySL.entityEvents.GetCount() > 0)
                {
                    GameEntityEventSL evtOnDie = entitySL.entityEvents.GetEventByName(GameEntityEventNames.OnDie);
                    if (evtOnDie != null)
                    {
                        // The event's name text and value both come from this entity's OnDie
                        // settings entry.
                        GlobalEventManager.Instance.InvokeEventHandlers(evtOnDie.text, this, new GlobalEventsArgs(evtOnDie.value));
                    }
                }
            }
        }

        if (null != abilityComponent && (abilityComponent.HasAbilityWithType(AbilityTypes.Transporter) && null != WavesManager.Instance))
        {
            // Any Transporter ability marks the wave manager as spawning enemies.
            WavesManager.Instance.spawningEnemies = true;
        }
		
		// From here on, the currentState setter rejects changes until Deactivate.
		currentState = AnimationStates.Death;
		
		if(_geEntitySL != null && _geEntitySL.sfx != null && AudioManager.Instance != null)
		{
			for (int i=0;i<_geEntitySL.sfx.Length;i++)
			{
				// Plays only the first sfx entry named "dying", after setting that entry's
				// relativeVolume to 0.4.
				if (_geEntitySL.sfx[i].eventName.Equals("dying"))
				{
                    _geEntitySL.sfx[i].relativeVolume = 0.4f;
					AudioManager.Instance.PlayEvent(_geEntitySL.sfx[i], null);
					break;
				}
			}
		}
		
		// for totems with speed 0
		if(null != moveComponent && !moveComponent.Immovable)
		{
			// A movable creep with at most one checkpoint frees its current waypoint; if that tile
			// is buildable and pathable, all paths are recalculated.
			if(((MoveByPathComponent)moveComponent).CheckpointNodes.Length <= 1)
			{
				Node<com.fenbenix.td.map.MapWaypointEntity> node = ((MoveByPathComponent)moveComponent).CurrentNode;
				if(null != node)
				{
					node.Value.ResetEntity();
					if(node.Value.tileType == TileTypes.Build_Pathable || node.Value.tileType == TileTypes.Build_Pathable_Static)
					{
						WavesManager.Instance.UpdatePaths(true);
					}
				}
			}
		}
		
		if(shadowCaster != null && shadowCaster.active)
		{
			shadowCaster.SetActiveRecursively(false);
		}
		
		if(null != _healthBarComponent)
		{
			_healthBarComponent.Deactivate ();
		}

		//give gold for Kills
		if(null != _modifierComponent && null != GameManager.Instance.modifierComponent && null != WavesManager.Instance && WavesManager.Instance.PrimeForKillsEnabled)
		{
			// The copy leaves out Lives, so applying the reward to the game modifier touches only
			// the other fields.
			Modifier mod = _modifierComponent.currentModifier.DeepCopyExcludeType( ModifierFieldTypes.Lives );
			if(mod.HasModifierField(ModifierFieldTypes.Gold))
			{
				int primeBonus = GameManager.Instance.CountKillPrimeBonus( mod.GetFieldByType( ModifierFieldTypes.Gold ).modValue );
				if (mod.GetFieldByType(ModifierFieldTypes.Gold).notification != null)
				{
					if(primeBonus > 0)
					{
						mod.GetFieldByType(ModifierFieldTypes.Gold).notification.prefab = "bonusNotification";
						// For example, a Gold value of 10 with a prime bonus of 3 gives 13, with
						// "3" as the notification text and the bonus prefab.
						mod.GetFieldByType(ModifierFieldTypes.Gold).modValue += primeBonus;
						mod.GetFieldByType(ModifierFieldTypes.Gold).notification.optionalText = primeBonus.ToString();
					}
					else
					{
						mod.GetFieldByType(ModifierFieldTypes.Gold).notification.prefab = "standardNotification";
					}
				}
				GameManager.Instance.modifierComponent.ApplyModifier(mod, false);
			}	
		}
		// summon Death Effect
		if(_entityFXSL != null && !string.IsNullOrEmpty(_entityFXSL.deathFX.name))
		{
			// The FX name is lowercased before the lookup. The effect is parented to the creep at
			// local zero, and it is destroyed after the set duration only when that duration is
			// positive.
			deathFX = Library.instance.GetSessionFXObjectByName(_entityFXSL.deathFX.name.ToLower());
			if(null != deathFX)
			{
				deathFX.info.transform.parent = info.transform;
				deathFX.info.transform.localPosition = Vector3.zero;
				if (_entityFXSL.deathFX.duration > 0)
				{
					AutoDestroyer dest=deathFX.AddAutoDestroyer();
					dest.InitWithGameManager();
					dest.SetDelay=_entityFXSL.deathFX.duration;
					dest.Run();
				}
			}
		}
		
	}
	
	#endregion
	
	/// <summary>
	/// Reads the creep's total health, not just the change being applied. The bar shows health *
	/// 100 / defaultValue, so 30 of 120 shows 25. Health at or below 0 calls Die and returns before
	/// the speed step.
	/// </summary>
	protected virtual void onModifierApplied (Modifier modifierToApply)
	{
		if(modifierToApply.HasModifierField(ModifierFieldTypes.Health))
		{
			ModifierField modificator = _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health);
			float health = modificator.modValue;
			if(isAlive)
			{
				if(health > 0f)
				{
					if(null != _healthBarComponent)
					{
                        _healthBarComponent.UpdateHealthWithPercent((health * 100f) / modificator.defaultValue);
					}
				}
				else
				{
					Die ();
                    return;
				}
			}
		}		
		
		if(modifierToApply.HasModifierField(ModifierFieldTypes.Speed))
		{
			// The new total speed sets the move speed and, through the animator, an animation
			// state matching that speed.
			float value = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
			if(null != _moveComponent)
			{
				_moveComponent.moveSpeed = value;
			}
			
			AnimatorComponent animator = LookupComponentByType<AnimatorComponent>() as AnimatorComponent;
			if(null != animator)
			{
				currentState = animator.GetStateFromSpeed(value);
			}
		}
	}
	
	/// <summary>
	/// Only speed is handled here. Removing a speed modifier restores the total speed and also
	/// re-enables movement.
	/// </summary>
	protected virtual void onModifierUnapplied (Modifier modifierToApply)
	{		
		if(modifierToApply.HasModifierField(ModifierFieldTypes.Speed))
		{
			float value = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;			
			if(null != _moveComponent)
			{
				_moveComponent.moveSpeed = value;
				_moveComponent.isAbleToMove = true;
			}
			
			AnimatorComponent animator = LookupComponentByType<AnimatorComponent>() as AnimatorComponent;
			if(null != animator)
			{
				currentState = animator.GetStateFromSpeed(value);
			}
		}
	}
	
	/// <summary>
	/// Picks how to play the clip for the current state. A None clip stops playback. States up to
	/// Attack1 start with a random offset when nothing is playing, or are stored as the paused clip
	/// while the game is paused. Later states play with zero delay. Run and Walk restart at a
	/// random offset, and other clips crossfade while one is playing.
	/// </summary>
	protected void OnStateChanged ()
	{
		AnimatorComponent animator =  LookupComponentByType<AnimatorComponent>() as AnimatorComponent;
		if(null != animator)
		{
			string animationName = animator.GetAnimationFromState(currentState);
			if(animationName == AnimationNames.None)
			{
				animator.StopAnimations();
			}
			else if(currentState <= AnimationStates.Attack1)
			{
				if ( !animator.isPlaying && isActive)
				{
					if ( GameManager.Instance.currentGameState!=GameStates.Pause)
					{
						animator.PlayAnimationWithOffset(animator.GetAnimationFromState(currentState), (float)new System.Random().NextDouble());
					}
					else
					{
						animator.PausedAnimation=animator.GetAnimationFromState(currentState);
					}
				}
				else if(currentState == AnimationStates.Run || currentState == AnimationStates.Walk)
				{
					animator.PlayAnimationWithOffset(animator.GetAnimationFromState(currentState), (float)new System.Random().NextDouble());
				}
				else
				{
					animator.CrossFadeAnimation(animationName);				
				}
			}
			else if(false == animator.isPlaying)
			{
				if(currentState == AnimationStates.Run || currentState == AnimationStates.Walk)
				{
					animator.PlayAnimationWithOffset(animator.GetAnimationFromState(currentState), (float)new System.Random().NextDouble());
				}
				else
				{
					animator.PlayAnimationWithDelay(animationName, 0f);
				}
			}
			else if(currentState == AnimationStates.Run || currentState == AnimationStates.Walk)
			{
				animator.PlayAnimationWithOffset(animator.GetAnimationFromState(currentState), (float)new System.Random().NextDouble());
			}
			else
			{
				animator.CrossFadeAnimation(animationName);
			}
		}
	}
	
	/// <summary>
	/// When the wave has a modifier, the settings and talents are rebuilt and the wave modifier is
	/// copied, enlarged and applied. Then, in every case, health is scaled by the difficulty
	/// coefficient and an optional health field is added, with the defaults saved after each step.
	/// </summary>
	protected void InitWithWave()
	{		
		if(null != waveState && null != waveState.Wave && null != waveState.Wave.setting && null != waveState.Wave.setting.modifier)
		{
			InitFromSettings();
		
			Modifier settingsModifier = waveState.Wave.setting.modifier.GetModifier().DeepCopy();
			modifierComponent.EnlargeModifier(settingsModifier);
			modifierComponent.ApplyModifier(settingsModifier, false);
			modifierComponent.currentModifier.SaveToDefault();
			
		}
		
		//Need only for enemies
		modifierComponent.currentModifier.EnlargeByCoef(ModifierFieldTypes.Health, WavesManager.Instance.DifficultyCoef);
		modifierComponent.currentModifier.SaveToDefault();
			
		if(null != waveState && waveState.healthIncPercent != 0f)
		{
			// A single additive Health field whose value and default both equal healthIncPercent;
			// isApplyToDefault is false.
			Modifier modifier = new Modifier();
			ModifierField field = new ModifierField();
			field.isApplyToDefault = false;
			field.modType = ModifierFieldTypes.Health;
            field.modValue = waveState.healthIncPercent;
			field.defaultValue = field.modValue;
			field.applyType  = ModifierApplyTypes.Additive;
			
			modifier.AddField(field);			
			modifierComponent.EnlargeModifier(modifier);
			modifierComponent.ApplyModifier(modifier, false);
			modifierComponent.currentModifier.SaveToDefault();
		}
	}
		
	/// <summary>
	/// Clears the death flag, finds a move component if none is assigned, places it at the spawn
	/// position and remembers the wave.
	/// </summary>
	public virtual void SpawnAtPosition (Vector3 spawnPosition, Wave wave)
	{	
		_isDead = false;
		
		if(null == _moveComponent)
		{
			_moveComponent = (MoveComponent)LookupComponentByType<MoveComponent>();
		}
		
		if(null != _moveComponent)
		{
			_moveComponent.currentPosition = spawnPosition;
		}
		
		_spawnerWave = wave;
	}
	
	public virtual void SpawnAtTile (int tileIndex)
	{
		// Clears the death flag and looks up a MoveByPathComponent if no move component is
		// assigned yet.
		_isDead = false;
		
		if(null == _moveComponent)
		{
			_moveComponent = (MoveByPathComponent) LookupComponentByType<MoveByPathComponent>();
		}
	}
	
	public virtual void SpawnAtTile (int tileIndex, Wave wave)
	{
		SpawnAtTile(tileIndex);
		_spawnerWave = wave;
	}
	
	/// <summary>
	/// Set and Unset add or remove only the given bits and keep the others.
	/// </summary>
	public void SetBitType (EnemyBitFlags newType)
	{
		_enemyBitFlag = FlagsHelper.Set<EnemyBitFlags>(_enemyBitFlag, newType);
	}

	public void UnsetBitType (EnemyBitFlags newType)
	{
		_enemyBitFlag = FlagsHelper.Unset<EnemyBitFlags>(_enemyBitFlag, newType);
	}

    public void SetDamageBitType(DamageTypeBitFlags newType)
    {
        _enemyDamageBitFlag = FlagsHelper.Set<DamageTypeBitFlags>(_enemyDamageBitFlag, newType);
    }

    public void UnsetDamageBitType(DamageTypeBitFlags newType)
    {
        _enemyDamageBitFlag = FlagsHelper.Unset<DamageTypeBitFlags>(_enemyDamageBitFlag, newType);
    }
	
    /// <summary>
    /// At the end of the spawn clip, a creep with speed 0 and no current vector node switches to
    /// Idle; other creeps keep the state their speed gave them.
    /// </summary>
    protected virtual void SpawnAnimAnimationEnded()
    {
        float speed = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
        if(speed == 0f && _moveComponent is MoveByPathComponent && ((MoveByPathComponent)_moveComponent).CurrentVectorNode == null)
        {
            currentState = AnimationStates.Idle;
        }
    }
}

namespace com.fenbenix.td.entities.enemies
{
	/// <summary>
	/// Plain data holder for wave, speed, health, path position and type, with no logic of its own.
	/// </summary>
	public class Enemy
	{
		private Wave _wave;
		private float _speed;
		private float _maxHealth;
		private int _currentTileIndex;
		private int _currentPathIndex;
		private Node<MapWaypointEntity> _currentPathNode;
		private Vector3 _targetVector;
		private float _currentHealth;
		private string _enemyType;
		
		public Wave wave
		{
			get{return _wave;}
			set{_wave = value;}
		}
		
		public float speed
		{
			get{return _speed;}
			set{_speed = value;}
		}
		
		public float maxHealth
		{
			get{return _maxHealth;}
			set{_maxHealth = value;}
		}
		
		public int currentTileIndex
		{
			get{return _currentTileIndex;}
			set{_currentTileIndex = value;}
		}
		
		public int currentPathIndex
		{
			get{return _currentPathIndex;}
			set{_currentPathIndex = value;}
		}
		
		public Node<MapWaypointEntity> currentPathNode
		{
			get{return _currentPathNode;}
			set{_currentPathNode = value;}
		}
		
		public float currentHealth
		{
			get{return _currentHealth;}
			set{_currentHealth = value;}
		}
		
		public string enemyType
		{
			get{return _enemyType;}
			set{_enemyType = value;}
		}
	}
}
