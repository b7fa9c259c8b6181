/*
 * A pooled scene entity that keeps three things: a registry of its entity components keyed by full
 * type name, a list of affects applied to it, and optional FX entities spawned from its data
 * record. Awake fills the registry from the components on its game object, resolves the modifier,
 * ability, animator, particle and color animator components, and adds some of them when absent.
 * Activate raises onActivated, activates abilities, fires the record's OnActivated event and
 * spawns the entity FX. Deactivate clears affects, fires the deactivation events, and releases
 * each FX entity and then itself. Each frame, Update prunes finished affects and, after a delayed
 * Release, finishes returning the entity once ReleaseDelay has passed.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using com.fenbenix.td.affecting;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;
using JsonFx.Json;
using com.fenbenix.td.map;

[RequireComponent(typeof(ParticleSystemComponent))]
[RequireComponent(typeof(ModifierComponent))]
[RequireComponent(typeof(AbilityComponent))]
public class GameEntity : Mediator, IAffectable, IGameEntity, IReusable
{
	/// <summary>
	/// Taken by doRemoveComponent and doResetComponents around their work on the component
	/// dictionary; doAddComponent does not take it.
	/// </summary>
	private object _thisLock = new object();

	#region Fields
	
	public bool castShadows;
	public bool drawGizmo;
	[HideInInspector] public GameEntity spawnFX;
	[HideInInspector] public GameEntity shootFX;
	[HideInInspector] public GameEntity deathFX;
	[HideInInspector] public GameEntity entityFX;
	/// <summary>
	/// Source for EntityFXSL; while it is null that property hands out a fresh AbilityFXSL instead.
	/// </summary>
	[HideInInspector] protected GameEntityFXSL _entityFXSL;

	protected GameEntitySL _geEntitySL;
	protected FieldTileEntity _masterTile;
	
	/// <summary>
	/// Keyed by each component's type FullName, so at most one component per concrete type is
	/// stored, and LookupComponentByType depends on that key.
	/// </summary>
	protected IDictionary<string, IGameEntityComponent> _components;

	/// <summary>
	/// Re-sorted after every AddAffect using Affect's own ordering, so the lookups below see
	/// affects in that order.
	/// </summary>
	protected List<Affect> _affects;
	protected ModifierComponent _modifierComponent;
	protected AbilityComponent _abilityComponent;
	protected AnimatorComponent _animatorComponent;
	protected ParticleSystemComponent _particleSystemComponent;
	protected ColorAnimatorComponent _colorAnimatorComponent;

	protected string _entityType;
	protected AutoDestroyer _autoDestroyer;

	public bool flyingHpFlag;
	public bool invisibleHpFlag;

	protected GameObjectReusable _gameObjectReusable;
	/// <summary>
	/// When above zero, Release only detaches the entity and arms _releaseTimer. Update completes
	/// the release once the timer reaches this many seconds, and _readyToRelease marks that a
	/// delayed release is pending.
	/// </summary>
	public float ReleaseDelay;
	private float _releaseTimer;
	private bool _readyToRelease;
	protected string _reusableName;
	/// <summary>
	/// When set, finishing a release destroys the game object instead of raising BecameUnused.
	/// </summary>
	public bool isNotPoolable;
	
	#endregion

	#region Events

	public event EventHandler onActivated;
    public event EventHandler onDeactivated;
	public event EventHandler onAffectDeactivated;
    public event EventHandler onAbilityOnAffectStart;
    public event EventHandler onAbilityOnAffectStop;
    public event EventHandler onAbilityOnAffectPingUp;
    public event EventHandler onAbilityOnAffectPingDown;
	public event EventHandler<ModifierFieldChangeEventArgs> onModFieldValueChanged;
	/// <summary>
	/// Raised when a poolable entity finishes its release; isReleasable reports whether anything
	/// listens to it.
	/// </summary>
	public event EventHandler BecameUnused;
	#endregion

	#region Properties
	
	/// <inheritdoc cref="IAffectable"/>
	public List<Affect> Affects
	{
		get
		{
			return _affects;
		}
	}

	public FieldTileEntity masterTileMediator
	{
		get { return _masterTile; }
		set { _masterTile = value; }
	}
	
	public ModifierComponent modifierComponent
	{
		get { return _modifierComponent; }
		set { _modifierComponent = value; }
	}
	
	public AbilityComponent abilityComponent
	{
		get { return _abilityComponent; }
		set { _abilityComponent = value; }
	}

	public AnimatorComponent animatorComponent
	{
		get { return _animatorComponent; }
		set { _animatorComponent = value; }
	}
	
	public ColorAnimatorComponent colorAnimatorComponent
	{
		get { return _colorAnimatorComponent; }
		set { _colorAnimatorComponent = value; }
	}

	public ParticleSystemComponent particleSystemComponent
	{
		get { return _particleSystemComponent; }
		set { _particleSystemComponent = value; }
	}

	public string entityType { get { return _entityType; } }
	
	
	public GameEntitySL entitySL
	{
		get { return _geEntitySL; }
		set { _geEntitySL = value; }
	}
	
	public AutoDestroyer AutoDestroyer
	{
		get { return _autoDestroyer; }
	}
	

	public string ReusableName
	{
		get
		{
			return _reusableName;
		}
		set
		{
			_reusableName = value;
		}
	}

	/// <summary>
	/// Particles and animations are stopped first. The remaining steps either wait for ReleaseDelay
	/// or run at once: the GameObjectReusable is released, then the object is destroyed or
	/// BecameUnused is raised. Update repeats these same finishing steps when the delay ends.
	/// </summary>
	public void Release()
	{
		if (null != _particleSystemComponent && _particleSystemComponent.Count > 0)
		{
		    _particleSystemComponent.KillAll();
			_particleSystemComponent.StopAllCoroutines();
		}

		if (null != _animatorComponent)
		{
			_animatorComponent.StopAnimations();
		}

		if(ReleaseDelay > 0.0f)
		{
			_releaseTimer = 0.0f;
			_readyToRelease = true;
			// Detached from its parent so it no longer follows it while the delay runs.
			info.transform.parent = null;
			return;
		}

		if (null != _gameObjectReusable)
		{
			_gameObjectReusable.Release();
		}

		if(IsNotPoolable)
		{
			Destroy(info.gameObject);
		}
		else
		{
			if (BecameUnused != null)
				BecameUnused(this, EventArgs.Empty);
		}
	}
	
	/// <summary> true если нельзя отправлять в пул их автопулления</summary>
	public bool IsNotPoolable
	{
		get { return isNotPoolable; }
		
	}
	#endregion

	public bool isReleasable
	{
		// True only while some handler is attached to BecameUnused.
		get { return null != BecameUnused; }
	}

	public virtual AbilityFXSL EntityFXSL
	{	
		get 
		{
			// A new empty AbilityFXSL is created on every read while no FX record is set; nothing
			// is cached.
			if (_entityFXSL == null)
			{
				return new AbilityFXSL();
			}
			
			return _entityFXSL.entityFX; 
		}
		set
		{ 
			_entityFXSL.entityFX = value;
		}	
	}
	
    #region Unity Functions
    /// <summary>
    /// Order: base activation, the onActivated event, ability activation, the record's OnActivated
    /// event, then FX spawning.
    /// </summary>
    public override void Activate()
    {
        base.Activate();

        if (onActivated != null)
            onActivated(this, EventArgs.Empty);
		
        if (null != abilityComponent)
            abilityComponent.Activate();
        // The record's OnActivated event, if present, goes to the global event manager with its
        // text and, wrapped in GlobalEventsArgs, its value.
        if(entitySL != null && entitySL.entityEvents != null && entitySL.entityEvents.GetCount() > 0)
        {
            GameEntityEventSL eventSL = entitySL.entityEvents.GetEventByName(GameEntityEventNames.OnActivated);
            if(eventSL != null)
            {
                GlobalEventManager.Instance.InvokeEventHandlers(eventSL.text, this,
                                                                new GlobalEventsArgs(eventSL.value));
            }
        }
		
	    // SpawnEntityFX first releases any entity FX left from an earlier spawn.
	    SpawnEntityFX(EntityFXSL);
    }

    /// <summary>
    /// The LookupComponentByType calls only find components that AddEntityComponents has just put
    /// in the registry, so registration must come first.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        AddEntityComponents(info.gameObject.GetComponents<GameEntityComponent>());

        // An existing list is emptied and trimmed rather than replaced.
        if (_affects == null)
        {
            _affects = new List<Affect>();
        }
	    else
	    {
            _affects.Clear();
            _affects.TrimExcess();
	    }

        if (null == _modifierComponent)
            _modifierComponent = LookupComponentByType<ModifierComponent>();
        if (null == _abilityComponent)
            _abilityComponent = LookupComponentByType<AbilityComponent>();
        if (null == _animatorComponent)
            _animatorComponent = LookupComponentByType<AnimatorComponent>();
        if (null == _particleSystemComponent)
            _particleSystemComponent = LookupComponentByType<ParticleSystemComponent>();

        // An AnimatorComponent is added only when some child has an Animation and none was found.
        // A ParticleSystemComponent is added likewise only when info lists particle systems.
        Animation[] animations = gameObject.GetComponentsInChildren<Animation>();
        if (animations.Length > 0 && null == _animatorComponent)
        {
            _animatorComponent = info.gameObject.AddComponent<AnimatorComponent>();
            AddEntityComponent(_animatorComponent);
        }
        if (null != info.particleSystems)
        {
	        if (info.particleSystems.Length > 0 && null == _particleSystemComponent)
	        {
	            _particleSystemComponent = info.gameObject.AddComponent<ParticleSystemComponent>();
	            AddEntityComponent(_particleSystemComponent);
	        }
        }
			
        // After this step a ColorAnimatorComponent is always held, either found or newly added and
        // registered.
        if (null == _colorAnimatorComponent)
            _colorAnimatorComponent = LookupComponentByType<ColorAnimatorComponent>();
        if (null == _colorAnimatorComponent)
        {
            _colorAnimatorComponent = info.gameObject.AddComponent<ColorAnimatorComponent>();
            AddEntityComponent(_colorAnimatorComponent);
        }

		// Null when the object has no GameObjectReusable; Release and Update check for that before
		// using it.
		_gameObjectReusable = GetComponent<GameObjectReusable>();

	    // The lower-cased transform name, e.g. a transform named "FireTower" gives "firetower".
	    _reusableName = info.transform.name.ToLower();
    }

	/// <summary>
	/// Registers the object's components again. A type already stored is not added to the
	/// dictionary twice, but each component is registered again and all are reset.
	/// </summary>
	public override void WarmUp()
	{
		base.WarmUp();
		AddEntityComponents(info.gameObject.GetComponents<GameEntityComponent>());
	}

    public override void Deactivate()
    {
        if (this is IAffectable)
			ClearUpAffects();
		
        if (onDeactivated != null)
            onDeactivated(this, EventArgs.Empty);

        if (entitySL != null && entitySL.entityEvents != null && entitySL.entityEvents.GetCount() > 0)
        {
            GameEntityEventSL eventSL = entitySL.entityEvents.GetEventByName(GameEntityEventNames.OnDeactivated);
            if (eventSL != null)
            {
                GlobalEventManager.Instance.InvokeEventHandlers(eventSL.text, this, 
                                                                new GlobalEventsArgs(eventSL.value));
            }
        }

		// Each attached FX entity is released and its reference cleared, so a later activation
		// starts with none of them.
		if (null != spawnFX)
		{
			spawnFX.Release();
			spawnFX = null;
		}
		if (null != deathFX)
		{
			deathFX.Release();
			deathFX = null;
		}
		if (null != entityFX)
		{
			entityFX.Release();
			entityFX = null;
		}

	    // Runs before base.Deactivate. With ReleaseDelay above zero this only detaches the entity
	    // and leaves completion to Update.
	    Release();

        base.Deactivate();
    }

    
    
    #endregion

    #region Public Functions
    /// <summary>
    /// Creates the AutoDestroyer on first call and returns that same instance afterwards.
    /// </summary>
    public AutoDestroyer AddAutoDestroyer()
    {
        if (null == _autoDestroyer)
            _autoDestroyer = info.gameObject.AddComponent<AutoDestroyer>();

        return _autoDestroyer;
    }

	/// <inheritdoc cref="IAffectable"/>
    public void AddAffect(IAffect affectToAdd)
    {
        _affects.Add((Affect) affectToAdd);
        _affects.Sort();
    }

	
	/// <inheritdoc cref="IAffectable"/>
    public void DeactivateAllAffects()
    {
        // Walks backwards and deactivates only active affects. Nothing is removed from the list.
        for (int i = Affects.Count - 1; i >= 0; --i)
        {
            if (Affects[i].isActive)
            {
                Affects[i].Deactivate();
            }
        }
    }

	
	/// <inheritdoc cref="IAffectable"/>
	public void ClearUpAffects()
	{
		// Active affects without variables are deactivated. Any other affect, inactive or with
		// variables, sets the flag, and then the list is kept whole. Example: [active without
		// variables, inactive] deactivates the first, flags on the second, and leaves both in the
		// list.
		bool hasAffectVariables = false;
	    for (int i = Affects.Count - 1; i >= 0; --i)
	    {
		    if (Affects[i].isActive && !Affects[i].HasVirables)
		    {
			    Affects[i].Deactivate();
		    }
	        else
		    {
		        hasAffectVariables = true;
		    }
	    }
		if (hasAffectVariables == false)
		{
			_affects.Clear();
			_affects.TrimExcess();
		}
	}

	/// <inheritdoc cref="IAffectable"/>
    protected void CheckForDeadAffects()
    {
        // Ready affects are collected in a first pass and removed in a second, so _affects is not
        // changed while the first loop indexes it.
        if (null == _affects || _affects.Count == 0) return;

		var tmpAffectList = new List<Affect>();

		// first pass: look for any inactive affects
	    var affectCount = _affects.Count;
	    for (int i = 0; i < affectCount; ++i)
		{
			if (_affects[i].CheckAffectReadyToDeactive())            
			{
			    // Marked inactive for every ready affect before any onAffectDeactivated handler
			    // runs.
			    _affects[i].SetActive(false);
				tmpAffectList.Add(_affects[i]);
			}
		}

		// second pass: deactivate and remove inactive affects
	    for (int i = 0; i < tmpAffectList.Count; i++)
		{
			// The handler receives the affect as sender, not this entity.
			if (onAffectDeactivated != null)
		        onAffectDeactivated(tmpAffectList[i], EventArgs.Empty);
			
		    tmpAffectList[i].Deactivate();
		    _affects.Remove(tmpAffectList[i]);
		}
		tmpAffectList.Clear();
	    tmpAffectList.TrimExcess();
    }
    
    #region GameEntity Affecting

    /// <summary>
    /// Получает текущий аффект с нужным типом способности среди аффектов текущего юнита.
    /// </summary>
    /// <param name="abilityType"></param>
    /// <returns></returns>
    public Affect GetAffectWithAbilityType(AbilityTypes abilityType)
    {
        // Returns the first affect in sorted order whose ability component has an ability of this
        // type, working or not, and null when none does.
        for (int i = 0; i < _affects.Count; i++)
        {
            if (_affects[i].abilityComponent.HasAbilityWithType(abilityType))
            {
                return _affects[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Получает текущий аффект с нужным типом способности среди аффектов текущего юнита.
    /// Проверяет IsWorking activeAbility.
    /// </summary>
    /// <param name="abilityType"></param>
    /// <returns></returns>
    public Affect GetStartedAffectWithAbilityType(AbilityTypes abilityType)
    {
        // An affect only counts here when its ability of this type reports IsWorking.
        for (int i = 0; i < _affects.Count; i++)
        {
            IAbility ability = _affects[i].abilityComponent.GetAbilityWithType(abilityType);
            if (ability != null && ability.IsWorking)
            {
                return _affects[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Something that can use to clear current unit from other things (affected object will lose focus in this method).
    /// </summary>
    /// <param name="source"></param>
	public void OnLoseFocusBy(GameEntity source)
	{
		// Only active affects whose Source is this exact entity lose focus; inactive ones from the
		// same source are skipped.
		IEnumerable<Affect> concreteAffects = Affects.Where(affect => affect.Source == source && affect.isActive == true);
		foreach (Affect effect in concreteAffects)
		{
			effect.LoseFocus();
		}
	}

	
	/// <inheritdoc cref="IAffectable"/>
	public void OnAbilityStart(IAbility startAbility)
    {
        // Each ability callback re-raises its event with the ability itself as sender.
        if (onAbilityOnAffectStart != null)
            onAbilityOnAffectStart(startAbility, EventArgs.Empty);
    }

	
	/// <inheritdoc cref="IAffectable"/>
	public void OnAbilityStop(IAbility stopAbility)
    {
        if (onAbilityOnAffectStop != null)
            onAbilityOnAffectStop(stopAbility, EventArgs.Empty);
    }

	/// <inheritdoc cref="IAffectable"/>
	public void OnAbilityPingUp(IAbility pingedDownAbility)
    {
        if (onAbilityOnAffectPingUp != null)
            onAbilityOnAffectPingUp(pingedDownAbility, EventArgs.Empty);
    }

	/// <inheritdoc cref="IAffectable"/>
	public void OnAbilityPingDown(IAbility pingedDownAbility)
    {
        if (onAbilityOnAffectPingDown != null)
            onAbilityOnAffectPingDown(pingedDownAbility, EventArgs.Empty);
    }
    #endregion

    /// <summary>
    /// Finished affects are pruned every frame before the pending delayed release is checked.
    /// </summary>
    public override void Update()
    {
        base.Update();

		CheckForDeadAffects();

		// Example: with ReleaseDelay 0.5 and 0.2 s frames, the timer reads 0.2, 0.4, 0.6, so the
		// release completes on the third frame. Clearing _readyToRelease first makes it complete
		// only once.
		if(_readyToRelease && ReleaseDelay > 0.0f)
		{
			_releaseTimer += Time.deltaTime;
			if(_releaseTimer >= ReleaseDelay)
			{
				_readyToRelease = false;
				if (null != _gameObjectReusable)
				{
					_gameObjectReusable.Release();
				}

				if(IsNotPoolable)
				{
					Destroy(info.gameObject);
				}
				else
				{
					if (BecameUnused != null)
						BecameUnused(this, EventArgs.Empty);
				}
			}
		}
    }

    /// <summary>
    /// Applies a copy made by DeepCopy, not the caller's instance.
    /// </summary>
    public virtual void ApplyGameEntityModifier(Modifier modifier, bool replace)
    {
        if (null != modifierComponent)
        {
			modifierComponent.ApplyModifier(modifier.DeepCopy(), replace);
        }
    }

    /// <summary>
    /// Passes the caller's own instance, not a copy, so matching it to what was applied is left to
    /// ModifierComponent.
    /// </summary>
    public virtual void UnapplyGameEntityModifier(Modifier modifier)
    {
        if (null != modifierComponent)
        {
            modifierComponent.UnapplyModifier(modifier);
        }
    }

    /// <summary>
    /// Stores the component under its full type name, registers it with this entity, then resets
    /// every registered component.
    /// </summary>
    public bool AddEntityComponent(IGameEntityComponent component)
    {
        string componentName = component.GetType().FullName;

        if (!doAddComponent(component, componentName))
            return false;
        component.Register(this, componentName);
        doResetComponents();
        return true;
    }

    /// <summary>
    /// Every component is registered even when its type was already stored. Components are reset
    /// once at the end rather than after each one, and the method returns true regardless.
    /// </summary>
    public bool AddEntityComponents(IGameEntityComponent[] components)
    {
        for (int i = 0; i < components.Length; ++i)
        {
            string componentName = components[i].GetType().FullName;
            doAddComponent(components[i], componentName);
            components[i].Register(this, componentName);
        }

        doResetComponents();
        return true;
    }

    /// <summary>
    /// Unregisters and resets only when the component was owned and found; otherwise
    /// doRemoveComponent has logged an error and nothing else happens.
    /// </summary>
    public void RemoveEntityComponent(IGameEntityComponent component)
    {
        if (!doRemoveComponent(component))
            return;
        component.Unregister();
        doResetComponents();
    }

    /// <summary>
    /// Matches on typeof(T).FullName exactly, so a subclass stored under its own name is not
    /// returned. Returns null when the registry is missing or empty.
    /// </summary>
    public T LookupComponentByType<T>() where T : class, IGameEntityComponent
    {
        IGameEntityComponent entityComponent;
        if (null != _components && _components.Count > 0 && _components.TryGetValue(typeof (T).FullName, out entityComponent))
            return entityComponent as T;
        return (T) null;
    }

    #endregion

    #region Private Functions

    #region Entity Component Functions

    /// <summary> 
    /// 	Adds an EntityComponent to the GameEntity. This is called automatically by EntityComponents upon creation, you 
    /// 	should never need to call this function manually.
    /// </summary>
    /// <param name="component">The <see cref="IGameEntityComponent"/> to add.</param>
    /// <param name="componentName">Should be the type of the component being added, specified by the [type].Name method.</param>
    /// <returns>True if the component was added successfully.</returns>
    protected bool doAddComponent(IGameEntityComponent component, string componentName)
    {
        if (null == _components)
            _components = new Dictionary<string, IGameEntityComponent>();

        if (componentName == string.Empty)
            Logger.LogWarning("AddComponent:  A component name was not specified. This might cause " +
                              "problems later.");

        // A second component with a type name already stored is neither stored nor given this
        // owner, yet true is still returned.
        if (!_components.ContainsKey(componentName))
        {
            component.Owner = this;
            _components.Add(componentName, component);
        }

        return true;
    }

    /// <summary> 
    /// 	Removes the specified component from the GameEntity. Note that if the component has been registered with any 
    /// 	GameEntities, it should be <see cref="IGameEntityComponent.Unregister"/>ed before removing. This is done 
    /// 	automatically when using RemoveEntityComponent.
    /// </summary>
    /// <param name="component">The component to remove.</param>
    protected bool doRemoveComponent(IGameEntityComponent component)
    {
        lock (_thisLock)
	    {
            string componentName = component.GetType().FullName;
            // See if we own this component. If so, remove it.
            if (component.Owner != this)
            {
                Logger.LogError("RemoveComponent: The component " + componentName + " is not owned by" +
                                " this entity. (" + name + ")");
                return false;
            }
            else if (!_components.Remove(componentName))
            {
                Logger.LogError("RemoveComponent: The component " + componentName +
                                " was not found on this entity. (" + name + ")");
                return false;
            }
        }


        return true;
    }

    /// <summary> 
    /// 	Resets all of the EntityComponents in the GameEntity's list. Mostly useful for resetting syncing calculations
    /// 	when removing or adding components.
    /// </summary>
    protected void doResetComponents()
    {
        lock (_thisLock)
	    {
            if (null != _components)
            {
                // Iterate through all components and initiate a reset on each.
                foreach (IGameEntityComponent component in _components.Values)
                {
                    // Unregistered components are skipped and not reset.
                    if (!component.IsRegistered)
                        continue;
                    component.Reset();
                }
            }
        }
    }

	
	/// <summary>
	/// Resets all registered components without changing which ones are stored.
	/// </summary>
	public virtual void ResetEntity()
	{
		doResetComponents();
	}
	#endregion

	/// <summary>
	/// One frame after starting, moves the object 2000 units down in local y, then moves it back
	/// the next frame, so the final position is unchanged.
	/// </summary>
	protected IEnumerator ColliderUpdateCoroutine() 
	{
		yield return null;
		info.transform.localPosition -= new Vector3(0, 2000f, 0);
		yield return null;
		info.transform.localPosition += new Vector3(0, 2000f, 0);
	}

	/// <summary>
	/// Same round trip, but the object stays shifted for delay seconds before moving back.
	/// </summary>
	protected IEnumerator ColliderUpdateCoroutine(float delay) 
	{
		yield return null;
		info.transform.localPosition -= new Vector3(0, 2000f, 0);
		yield return new WaitForSeconds(delay);
		info.transform.localPosition += new Vector3(0, 2000f, 0);
	}



	/// <summary>
	/// Fetches a session FX object by the lower-cased name. With follow it is parented and centred
	/// on this entity; otherwise it is only placed at this entity's current world position.
	/// </summary>
	public virtual void SpawnEntityFX(AbilityFXSL entityFXSL)
	{
		if(null != entityFX)
		{
			entityFX.Release();
			entityFX = null;
		}
		if (entityFXSL != null && !String.IsNullOrEmpty(entityFXSL.name))
		{
			entityFX = Library.instance.GetSessionFXObjectByName(entityFXSL.name.ToLower());
			if (null != entityFX)
			{
				if (entityFXSL.follow)
				{
					entityFX.info.transform.parent = info.transform;
					entityFX.info.transform.localPosition = Vector3.zero;
				}
				else
				{
					entityFX.info.transform.position = info.transform.position;
				}
				// If both this check and the next hold, AddAutoDestroyer returns the same
				// AutoDestroyer. The second block then overwrites the delay with
				// particlesController.MaxTime and calls Run again.
				if (null != entityFX.particleSystemComponent && entityFX.particleSystemComponent.Count > 0 && !entityFX.particleSystemComponent.IsLoop)
				{
					AutoDestroyer autoDestroyer = entityFX.AddAutoDestroyer();
					autoDestroyer.InitWithGameManager();
					autoDestroyer.SetDelay = entityFX.particleSystemComponent.MaxTime;
					autoDestroyer.Run();
				}
				if (null != entityFX.particlesController && entityFX.particlesController.Count > 0)
				{
					AutoDestroyer spawnFXAD = entityFX.AddAutoDestroyer();
					spawnFXAD.InitWithGameManager();
					spawnFXAD.SetDelay = entityFX.particlesController.MaxTime;
					spawnFXAD.Run();
				}
			}
		}
	}

	/// <summary>
	/// Copying the delegate to a local before the null check means a handler removed between check
	/// and call cannot cause a null invocation.
	/// </summary>
	protected virtual void OnModFieldChanged(ModifierFieldChangeEventArgs e)
	{
		var handler = onModFieldValueChanged;
		if (handler != null)
			handler(this, e);
	}					
	#endregion
}
