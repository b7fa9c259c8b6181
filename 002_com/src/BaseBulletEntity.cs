/*
 * Pooled projectile base. A shooter configures the bullet through InitializeWithTargetAndModifier,
 * calls OnShooted and then Activate. Each frame Update advances the timers, and once OnHitted has
 * marked a hit and hitDelay has elapsed, ApplyHit calls OnHit. OnHit pushes pooled Affect objects
 * carrying clones of the bullet's modifier and abilities onto the main target and any related
 * targets. Talent bonuses for flying or invisible targets go onto the shooter's modifier during
 * initialisation and come off in OnHit, coordinated through the shooter's flyingHpFlag and
 * invisibleHpFlag. Hit visuals either deactivate at once or set _waitBulletHitAnimation, so Update
 * deactivates the bullet when the "Bullet_hit" effect finishes.
 */
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.firing;
using System.Collections.Generic;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;
using com.fenbenix.td.affecting.abilities;

public abstract class BaseBulletEntity : GameEntity, IMediatable, IShootable, IReusable
{
    /// <summary>
    /// Incremented by every constructor call across all subclasses, pooled instances included; this
    /// class only ever increments it.
    /// </summary>
    public static int TotalBulletsCount = 0;	
	
    public string bulletType;
    public float defaultBulletSpeed;
    public float defaultDistanceToHit;
    /// <summary>
    /// Seconds Update waits after OnHitted before calling ApplyHit. OnHitted resets the timer, so
    /// time that passed before the hit does not count. Example with hitDelay 0.2 and 0.05 s frames:
    /// the timer reads 0.05, 0.1, 0.15, 0.2 over four frames, and on the fifth the hit is applied.
    /// With zero, the next Update applies it.
    /// </summary>
    public float hitDelay;
    [HideInInspector]
    public float lastMagnitudeToTarget;
    /// <summary>
    /// Used for the target's color animation and copied onto the main target's Affect only; related
    /// targets get an Affect without these settings.
    /// </summary>
    public Color affectColor = Color.white;
    public float affectColorSpeed = 3.0f;

    protected OnHitDelegate onHitDelegate;
    protected OnMissDelegate onMissDelegate;
    public ShootAlgorithmDelegate shootAlgorithmDelegate;

    protected GameEntity _currentTarget;
    /// <summary>
    /// Targets beyond the first, filled only by the list overload; OnHit gives each its own Affect
    /// and skips any entry equal to _currentTarget.
    /// </summary>
    protected List<GameEntity> _relatedTargets;


    /// <summary>
    /// Aim point, taken from the target's position at initialisation unless an explicit nonzero
    /// point is given; Update overwrites it with the target's last position when the target goes
    /// inactive.
    /// </summary>
    protected Vector3 _targetPoint;
    private Vector3 _spawnPosition;

    private float _bulletSpeed;
    private float _distanceToHit;
    private float _aliveTime;
    private float _bulletHitTimer;
    /// <summary>
    /// Both bonus modifiers are allocated once in Awake and reused for every shot, being reset
    /// before they are filled and again at the end of OnHit.
    /// </summary>
    private Modifier invisibleHpModifier;
    private Modifier flyingHpModifier;

    /// <summary>
    /// _isHitted is set by OnHitted; _hitApplied is cleared by OnShooted and set by OnHit, so
    /// Update triggers ApplyHit at most once per shot.
    /// </summary>
    protected bool _isHitted;
    protected bool _hitApplied;

    /// <summary>
    /// While true, Update skips all timers and only polls the hit effect, deactivating the bullet
    /// when it ends.
    /// </summary>
    protected bool _waitBulletHitAnimation;
    protected ParticleEmitter _waitBulletHitEmitter;
    protected ParticleSystem _waitBulletHitParticleSystem;

    [HideInInspector]
    public float bulletSpeed
    {
        get{ return _bulletSpeed; }
        set{ _bulletSpeed = value; }
    }

    [HideInInspector]
    public float distanceToHit
    {
        get{ return _distanceToHit; }
        set{ _distanceToHit = value; }
    }
 
    public Vector3 spawnPosition
    {
        get{ return _spawnPosition; }
        set{ _spawnPosition = value; }
    }
	
	[HideInInspector]
	public GameEntity parentShooter
	{
		get; set;
	}

    public GameEntity currentTarget
    {
        get { return _currentTarget; }
        set { _currentTarget = value; }
    }

    public Vector3 targetPoint
    {
        get { return _targetPoint; }
    }

    public float aliveTime
    {
        get { return _aliveTime; }
        set { _aliveTime = value; }
    }

    public BaseBulletEntity()
    { 
       TotalBulletsCount++;  
    }
    
	/// <summary>
	/// Runtime speed and hit distance start from the inspector defaults; they are assigned only
	/// here, not on each reuse from the pool.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		_entityType = GameEntityTypes.Bullet;
		bulletSpeed = defaultBulletSpeed;
		distanceToHit = defaultDistanceToHit;

		if (null != _particleSystemComponent)
			_particleSystemComponent.EmitAndStopOthers("Bullet_hit");

        flyingHpModifier = new Modifier();
        invisibleHpModifier = new Modifier();

	}
	
	public override void Activate()
    {
        base.Activate();

        // spawnPosition is set by the shooter before activation, so a reused bullet starts at the
        // shooter and not where it last stopped.
        info.transform.position = spawnPosition;

        if (null != info.meshRenderer)
        {
            info.meshRenderer.enabled = true;
        }

		// parentShooter must already be assigned when a particlesController exists. Bullets from
		// non-magic shooters kill their leftover particles; all emitters then restart with the hit
		// emitter stopped, so only the flight effects show.
		if(particlesController != null && parentShooter.entityType != GameEntityTypes.Magic_Shooter)
            particlesController.KillAll();

		if(particlesController != null)
		{
		    particlesController.EmitAll();
            particlesController.Stop("Bullet_hit");
		}

		if(null != _particleSystemComponent)
            _particleSystemComponent.Stop("Bullet_hit");
    }
	
	public override void Update()
	{
		base.Update();
		
		if(!isActive)
		    return;

        // Outside the Play state nothing advances, including hit timers and the wait for hit
        // effects.
        if (GameManager.Instance.currentGameState != GameStates.Play)
        {
            return;
        }
		
        // Legacy ParticleEmitter path: the bullet is done once no particles remain alive.
        if (_waitBulletHitAnimation && null != _waitBulletHitEmitter)
        {
            if (_waitBulletHitEmitter.particleCount > 0)
                return;

            _waitBulletHitAnimation = false;
            
			if(particlesController != null)
				particlesController.KillAll();

			Deactivate();

            return;
        }

        // ParticleSystem path: the bullet is done once the system stops playing.
        if (_waitBulletHitAnimation && null != _waitBulletHitParticleSystem)
        {
            if (_waitBulletHitParticleSystem.isPlaying)
                return;

            _waitBulletHitAnimation = false;

			_particleSystemComponent.KillAll();
            Deactivate();

            return;
        }

        // When the target has been deactivated, keep its last position in _targetPoint and drop
        // the reference, so the bullet no longer reads a recycled entity.
        if (null != _currentTarget && !_currentTarget.isActive)
        {
            _targetPoint = _currentTarget.info.transform.position;
            currentTarget = null;
        }

        // Accumulates only while active, in Play, and not waiting on a hit effect; the shooters
        // use it as an interpolation parameter and MultiHitBulletEntity divides by it.
        aliveTime += Time.deltaTime;

        if (hitDelay != 0 && _bulletHitTimer < hitDelay)
        {
            _bulletHitTimer += Time.deltaTime;
        }
        else if (_isHitted && !_hitApplied)
        {
            ApplyHit();
        }
    }
	
	/// <summary>
	/// References are cleared before SetActive(false) and the base call, so a pooled bullet keeps
	/// no shooter, target or callback from its last shot.
	/// </summary>
	public override void Deactivate()
	{
		if(particlesController != null)
			particlesController.StopAll();
	
	    parentShooter = null;
        onHitDelegate = null;
        onMissDelegate = null;
        shootAlgorithmDelegate = null;

        // TrimExcess also releases the list's spare capacity between shots.
        if (_relatedTargets != null)
        {
            _relatedTargets.Clear();
            _relatedTargets.TrimExcess();
        }
			
		_aliveTime = 0.0f;
	
        _currentTarget = null;
        SetActive(false);
		
		base.Deactivate();
	}
	
	/// <summary>
	/// Called per shot before Activate; subclasses extend it to reset their hit state.
	/// </summary>
	public virtual void OnShooted()
	{
	    _hitApplied = false;
	}
	
	public virtual void OnHitted()
	{
	    _isHitted = true;
	    _bulletHitTimer = 0f;
    }
	
	/// <summary>
	/// Single-target setup: no talent bonuses are applied and _relatedTargets stays empty.
	/// abilities must not be null. A zero pTargetPoint means "use the target's position", so an aim
	/// point exactly at the world origin cannot be requested.
	/// </summary>
	public virtual void InitializeWithTargetAndModifier(GameEntity target, Modifier modifier, List<IAbility> abilities, ShootAlgorithmDelegate shootAlgorithm, Vector3 pTargetPoint)
    {
        if (_relatedTargets == null)
        {
            _relatedTargets = new List<GameEntity>();
        }
        else
        {
            _relatedTargets.Clear();
            _relatedTargets.TrimExcess();
        }

        if (null != _modifierComponent && null != modifier)
		{
		    _modifierComponent.ApplyModifier(modifier, true);
		}
		
		if(null != _abilityComponent && (abilities.Count > 0))
		{
		    _abilityComponent.AddAbilities(abilities, true);
		}

        _targetPoint = (pTargetPoint == Vector3.zero) ? target.info.transform.position : pTargetPoint;

        currentTarget = target;
		shootAlgorithmDelegate = shootAlgorithm;
    }

    /// <summary>
    /// Multi-target setup. An empty list changes nothing except clearing _relatedTargets. With [A,
    /// B, C], A becomes currentTarget and B and C the related targets, and the caller's list is
    /// left holding [B, C] because RemoveAt edits it in place.
    /// </summary>
    public virtual void InitializeWithTargetAndModifier(List<GameEntity> targets, Modifier modifier, List<IAbility> abilities, ShootAlgorithmDelegate shootAlgorithm, Vector3 pTargetPoint)
    {
        if (_relatedTargets == null)
        {
            _relatedTargets = new List<GameEntity>();
        }
        else
        {
            _relatedTargets.Clear();
            _relatedTargets.TrimExcess();
        }

        if (targets.Count > 0)
        {
            foreach (GameEntity x in targets)
            {
                // Talent damage bonuses are applied to the shooter's modifier before the shot. The
                // shooter's flags make sure each bonus is applied at most once until OnHit removes
                // it. A tile (a mine spell's target) has no entity settings and takes none.
                if (null != x.entitySL && x.entitySL.setting != null)
                {
                    //is flying
                    if (x.entitySL.setting.modifier != null && x.entitySL.setting.modifier.GetModifier().GetFieldByType(ModifierFieldTypes.EnemyType).bitFlag == EnemyBitFlags.Air &&
                        !parentShooter.flyingHpFlag)
                    {
                        // The bonus modifier is emptied before the talent field is added; the
                        // shooter's flag is set only when a field exists, so later targets in the
                        // list and later shots skip this block until OnHit clears it.
                        flyingHpModifier.ResetToDefault();
                        ModifierField field = BaseTalent.Instance.GetStaticModField(TalentsNameTypes.IncreaseFlyingUnitsDamage);
                        if (field != null)
                        {
                            flyingHpModifier.AddField(field);
                            parentShooter.flyingHpFlag = true;

						    parentShooter.modifierComponent.ApplyModifier(flyingHpModifier, false);
                        }

                        field = BaseTalent.Instance.GetStaticModField(TalentsNameTypes.IncreaseFlyingAndInvisibleUnitsDamage, 1);
                        if (field != null)
                        {
                            flyingHpModifier.AddField(field);
                            parentShooter.flyingHpFlag = true;

                            parentShooter.modifierComponent.ApplyModifier(flyingHpModifier, false);
                        }
                    }

                    //is hiding?
                    if (x.entitySL.setting.abilities != null && x.entitySL.setting.abilities.Length > 0)
                    {
                        // Each Invisible ability can apply the invisible-unit bonus, but the flag
                        // stops it after the first time.
                        foreach (AbilitySL y in x.entitySL.setting.abilities)
                        {
                            if (y.settings.abilityType == AbilityTypes.Invisible && !parentShooter.invisibleHpFlag)
                            {
                                invisibleHpModifier.ResetToDefault();
                                ModifierField mod = BaseTalent.Instance.GetStaticModField(TalentsNameTypes.IncreaseInvisibleUnitsDamage);
                                if (mod != null)
                                {
                                    invisibleHpModifier.AddField(mod);
                                    parentShooter.invisibleHpFlag = true;

                                    parentShooter.modifierComponent.ApplyModifier(invisibleHpModifier, false);
                                }

                                mod = BaseTalent.Instance.GetStaticModField(TalentsNameTypes.IncreaseFlyingAndInvisibleUnitsDamage);
                                if (mod != null)
                                {
                                    invisibleHpModifier.AddField(mod);
                                    parentShooter.invisibleHpFlag = true;

                                    parentShooter.modifierComponent.ApplyModifier(invisibleHpModifier, false);
                                }
                            }
                        }
                    }
                }
            }

            if (null != _modifierComponent && null != modifier)
            {
                _modifierComponent.ApplyModifier(modifier, true);
            }

            if (null != _abilityComponent && (abilities.Count > 0))
            {
                _abilityComponent.AddAbilities(abilities, true);
            }

            // The first target fixes both the aim point and the main target.
            _targetPoint = (pTargetPoint == Vector3.zero) ? targets[0].info.transform.position : pTargetPoint;

            currentTarget = targets[0];

            if (targets.Count > 1)
            {
                targets.RemoveAt(0);
                _relatedTargets.AddRange(targets);
            }

            shootAlgorithmDelegate = shootAlgorithm;
        }
	}
	
	/// <summary>
	/// The bullet argument supplies the shooter credited through ApplyToEntityBy; ApplyHit passes
	/// this bullet. Setting _hitApplied first stops Update from calling ApplyHit again.
	/// </summary>
	public virtual void OnHit(IShootable bullet)
	{
		_hitApplied = true;
	
		if (null != _currentTarget && null != _currentTarget.modifierComponent && null != _modifierComponent )
		{
            // Returning here also skips the bonus removal at the end of this method, so the
            // shooter's flags stay as they are.
            if ((_currentTarget is BaseEnemyEntity) && !((BaseEnemyEntity)_currentTarget).isActive)
            {
                return;
            }

            _currentTarget.colorAnimatorComponent.RunColorAnimation(affectColor, affectColorSpeed);
		
			// GetFreeObject can return null when the affects pool has nothing free; the target is
			// then not affected.
			Affect affect = GameManager.Instance.affectsPool.GetFreeObject();
			
			if(null != affect)
			{
                // Clones of the bullet's components are handed over, so the Affect is independent
                // of later changes to this bullet.
                affect.InitializeAffect(modifierComponent.Clone(), abilityComponent.Clone(), 1);
				affect.Activate();
                affect.AffectColor = affectColor;
                affect.AffectSpeed = affectColorSpeed;

                affect.ApplyToEntityBy(_currentTarget, bullet.parentShooter);
			}
			
			if (_relatedTargets != null && _relatedTargets.Count > 0)
            {
                foreach (GameEntity target in _relatedTargets)
                {
                    if (target != _currentTarget)
                    {
                        affect = GameManager.Instance.affectsPool.GetFreeObject();
                        if (null != affect)
                        {
                            affect.InitializeAffect(modifierComponent.Clone(), abilityComponent.Clone(), 1);
                            affect.Activate();

                            affect.ApplyToEntityBy(target, bullet.parentShooter);
                        }
                    }
                }
            }
		}

        //if remove hp modifier from the bullet
        if (flyingHpModifier.HasModifierField(ModifierFieldTypes.Health) && parentShooter.flyingHpFlag)
        {
            parentShooter.modifierComponent.UnapplyModifier(flyingHpModifier);
            parentShooter.flyingHpFlag = false;
        }

        if (invisibleHpModifier.HasModifierField(ModifierFieldTypes.Health) && parentShooter.invisibleHpFlag)
        {
            parentShooter.modifierComponent.UnapplyModifier(invisibleHpModifier);
            parentShooter.invisibleHpFlag = false;
        }

        // Reset both modifiers so the next shot starts from empty bonus modifiers.
        flyingHpModifier.ResetToDefault();
        invisibleHpModifier.ResetToDefault();
    }
	
	/// <summary>
	/// Hides the mesh and plays the legacy "Bullet_hit" emitter. Without one the bullet deactivates
	/// at once; otherwise Update waits for its particles to die.
	/// </summary>
	public void ShowBulletHitAnimation()
	{
	    if (null != info.meshRenderer)
		{
		    info.meshRenderer.enabled = false;
		}

		if(particlesController != null)
		{
	        particlesController.EmitAndStopOthers("Bullet_hit");
            _waitBulletHitEmitter = particlesController.GetEmitter("Bullet_hit");
        }
        
		if (null == _waitBulletHitEmitter)
		{
		    Deactivate();
		}
		else
		{
		    _waitBulletHitAnimation = true;
		}
	}
	
	/// <summary>
	/// Same as ShowBulletHitAnimation but for a ParticleSystem; _particleSystemComponent must be
	/// non-null.
	/// </summary>
	public void ShowBulletHitParticleSystem()
    {
	    if (null != info.meshRenderer)
		{
		    info.meshRenderer.enabled = false;
		}

        _waitBulletHitParticleSystem = _particleSystemComponent.GetEmitter("Bullet_hit");

        if (null == _waitBulletHitParticleSystem)
        {
            Deactivate();
        }
        else
        {
            _waitBulletHitAnimation = true;
        }
    }
	
	/// <summary>
	/// Hook for subclasses, which call this and then decide how the bullet ends.
	/// </summary>
	protected virtual void ApplyHit()
	{
	    OnHit(this);
	}
   
    /// <summary>
    /// Editor-only marker: a red sphere of radius 6 at the bullet while it is active and drawGizmo
    /// is set.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (isActive && drawGizmo)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(info.transform.position, 6);
        }
    }		
}
