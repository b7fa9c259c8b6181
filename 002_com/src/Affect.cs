/*
 * Represents an effect that one entity places on an affectable destination. It carries its own
 * modifier and abilities, attaches under the destination's transform and pushes its modifier into
 * the destination's modifier component. InitializeAffect loads the modifier and abilities and
 * hooks ability events. ApplyToEntityBy then settles conflicts and blocking against the
 * destination's other active affects before adding itself and applying its modifier. Later,
 * ability ping up and ping down events reapply or unapply that modifier. A sphere trigger collider
 * and proxy can route trigger callbacks to a delegate, and Deactivate returns the object to its
 * container without handlers, references or FX.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using com.fenbenix.td.affecting;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.affecting.abilities;

using com.fenbenix.td.utils;
using com.fenbenix.td.core;
using com.fenbenix.td.utils.pool;
using com.fenbenix.td.entities;

/// <summary>
/// Affects order by priority both through IComparable and through the comparer from
/// sortAffectAscending; equality is defined by source, destination and ability component rather
/// than by reference.
/// </summary>
public class Affect : GameEntity, IComparable, IAffect, ITriggerDelegate {

	
	#region // fields and properties
				
	/// <summary>
	/// Entity that placed this affect; it may itself be an Affect, and ApplyAffectModifier walks
	/// such chains to the root. ApplyToEntityBy can overwrite it on another affect when a zone
	/// shooter is involved.
	/// </summary>
	protected IGameEntity _sourceEntity;
	public IGameEntity Source {
		get{ return _sourceEntity;}
	}
	
	/// <summary>
	/// Entity the affect is attached to; set in ApplyToEntityBy and cleared in Deactivate.
	/// </summary>
	protected IAffectable _destinationEntity;
	public IAffectable Destination {
		get{ return _destinationEntity;}
	}
				
	/// <summary>
	/// Conflict rank; InitializeAffect clamps it so it is never negative, and both comparers sort
	/// ascending by it.
	/// </summary>
	public int priority
        {
            get;
            set;

        }
	
    /// <summary>
    /// Raised with this affect as sender by AbilityPingUpHandler and AbilityPingDownHandler; both
    /// invocation lists are dropped in Deactivate and RemoveAffect, so subscribers must subscribe
    /// again after reuse.
    /// </summary>
    public event EventHandler onAffectPingUp;
    public event EventHandler onAffectPingDown;
		
	/// <summary>
	/// Found in Awake as the child named "FX"; AddFXToAffect parents effect objects under it.
	/// </summary>
	public Transform fxContainer;
	/// <summary>
	/// Parent the affect is moved back to when deactivated.
	/// </summary>
	public Transform affectsContainer;
	protected SphereCollider  _affectCollider;
	protected Rigidbody _affectRigidBody;
	protected ProxyBehaivour _affectProxy;
    public bool triggerStay
    {
        get;
        set;

    }
	
	public SphereCollider AffectCollider { get{ return _affectCollider;}}
	public Rigidbody AffectRigidBody { get{ return _affectRigidBody;}}
	public ProxyBehaivour AffectProxy { get{ return _affectProxy;}}
	public BaseShooter chainStart;	
	
	/// <summary>
	/// Releasable FX attached through AddFXToAffect; released and emptied on both Activate and
	/// Deactivate.
	/// </summary>
	private List<IReusable> _fxList;	
	public List<IReusable> FXList {
		get{ return _fxList;}
		set { _fxList = value;}
	}
	
	protected Color _affectColor;
	public Color AffectColor {
		get{ return _affectColor;}
		set{ _affectColor = value;}
	}
	
	protected float _affectSpeed;
	public float AffectSpeed {
		get{ return _affectSpeed;}
		set{ _affectSpeed = value;}
	}
	
	/// <summary>
	/// True when at least one ability reports IsVirable; false when there are no abilities.
	/// </summary>
	public bool HasVirables {
		get {
			if(abilityComponent.abilities != null && abilityComponent.abilities.Count > 0)
			{
				for (int i=0; i<abilityComponent.abilities.Count; ++i)
				{
					if(abilityComponent.abilities[i].IsVirable) return true;
				}
			}
			return false;
		}
	}
				
	#endregion
	
		
	public override void Awake ()
	{
		base.Awake ();
		
		fxContainer = this.SearchForGameObject(this.info.transform, "FX");		
		_fxList = new List<IReusable>();
		
		_affectCollider = this.info.transform.GetComponent<SphereCollider>();
		_affectRigidBody = this.info.transform.GetComponent<Rigidbody >();
		_affectProxy = this.info.transform.GetComponent<ProxyBehaivour>();
	}
	
	//---------------------------------------------------------------------------------------------------
	protected bool _updateCollider;
	/// <summary>
	/// Pending position reset: while set, Update returns the object to its local origin once the
	/// frames elapsed since _updateColliderStart reach a multiple of _updateColliderDelay.
	/// </summary>
	protected int _updateColliderDelay;
	protected int _updateColliderStart;
	/// <summary>
	/// With start frame 100 and delay 1 the reset happens at frame 101; with delay 5 it happens at
	/// frame 105. The &gt; 0 check keeps it from firing on the start frame itself.
	/// </summary>
	public override void Update ()
	{
		//1 фрейм ColliderWarmUp
		if(_updateCollider && Time.frameCount-_updateColliderStart > 0 && (Time.frameCount-_updateColliderStart)%_updateColliderDelay ==0)
		{
			// Undoes the 2000-unit downward shift made by the collider setup methods.
			this.info.transform.localPosition = Vector3.zero;
			_updateCollider = false;
		}
		
		base.Update ();
	}
	
	//---------------------------------------------------------------------------------------------------
	/// <summary>
    /// Инициализирует точку и радус на коллайдере и  устанавливает обьект с которым будут работать делегаты
    /// </summary>
    /// <param name="radius">Radius.</param>
    /// <param name="proxyDelegate">Proxy delegate.</param>
    public void InitColliderWithRadiusAndDelegate(float radius, ITriggerDelegate proxyDelegate){
		
		// A non-positive radius or a null delegate leaves everything untouched, including the
		// position shift and the pending reset.
		if (radius <= 0f)
        {
			return;
		}

        if (proxyDelegate == null)
        {
			return;			
		}

        if (null != _affectCollider)
        {
            if (!_affectCollider.enabled)
            {
                _affectCollider.enabled = true;
            }

            _affectCollider.radius = radius;
            _affectCollider.center = Vector3.zero;         

        }

        if (null != _affectProxy)
        {
            // The proxy forwards trigger callbacks to this delegate; its enabled state is not
            // changed here, though InitializeAffect and Deactivate disable it.
            _affectProxy.delagateMediator = proxyDelegate;
        }

		// The object is shifted 2000 units down now and Update puts it back at the local origin
		// one frame later, so the newly sized collider is moved out of place and back.
		_updateCollider = true;
		_updateColliderDelay = 1;
		_updateColliderStart = Time.frameCount;
		this.info.transform.localPosition -= new Vector3(0f,2000f,0f);
	}
	
	/// <summary>
	/// Same as the two-argument form, but Update waits delay frames, counted as in Update, before
	/// restoring the position.
	/// </summary>
	public void InitColliderWithRadiusAndDelegate(float radius, ITriggerDelegate proxyDelegate, int delay){
		if (radius <= 0f)
        {
			return;
		}

        if (proxyDelegate == null)
        {
			return;			
		}

        if (null != _affectCollider)
        {
            if (!_affectCollider.enabled)
            {
                _affectCollider.enabled = true;
            }

		    _affectCollider.radius = radius;
            _affectCollider.center = Vector3.zero;
        }

        if (null != _affectProxy)
        {
            _affectProxy.delagateMediator = proxyDelegate;
        }
		
		_updateCollider = true;
		_updateColliderDelay = delay;
		_updateColliderStart = Time.frameCount;
		this.info.transform.localPosition -= new Vector3(0f,2000f,0f);
	}
	
	/// <summary>
	/// Also offsets the collider centre from the local origin by offset.
	/// </summary>
	public void InitColliderWithRadiusAndDelegate(float radius, ITriggerDelegate proxyDelegate, int delay, Vector3 offset){
		if (radius <= 0f)
        {
			return;
		}

        if (proxyDelegate == null)
        {
			return;			
		}

        if (null != _affectCollider)
        {
            if (!_affectCollider.enabled)
            {
                _affectCollider.enabled = true;
            }

            _affectCollider.radius = radius;
            _affectCollider.center = Vector3.zero + offset;
        }

        if (null != _affectProxy)
        {
            _affectProxy.delagateMediator = proxyDelegate;
        }
		
		_updateCollider = true;
		_updateColliderDelay = delay;
		_updateColliderStart = Time.frameCount;
		this.info.transform.localPosition -= new Vector3(0f,2000f,0f);
	}
	
	/// <summary>
	/// Resizes without checking the radius or changing the delegate, and always waits 5 frames
	/// before Update restores the position.
	/// </summary>
	public void UpdateColliderWithRadius(float radius)
    {
		if (null != _affectCollider)
        {
            if (!_affectCollider.enabled)
            {
                _affectCollider.enabled = true;
            }
				
			_affectCollider.radius = radius;
            _affectCollider.center = Vector3.zero;
        }
		
		this.info.transform.localPosition -= new Vector3(0f,2000f,0f);
		_updateColliderDelay = 5;
		_updateColliderStart = Time.frameCount;
		_updateCollider = true;
	}
	
	/// <summary>
	/// Parents the FX at the FX container's origin and keeps it for later release only if it is
	/// releasable. If its GameObjectReusable is not releasable, its GameEntity component is checked
	/// instead; FX with no GameObjectReusable are parented but never tracked.
	/// </summary>
	public void AddFXToAffect(GameEntity fxTransform)
    {
		fxTransform.info.transform.parent = this.fxContainer as Transform;
		fxTransform.info.transform.localPosition = Vector3.zero;
						
		IReusable _affectFX = fxTransform.GetComponent<GameObjectReusable>();
		if(_affectFX != null)
        {
			if(!_affectFX.isReleasable)
            {
				_affectFX = fxTransform.GetComponent<GameEntity>();
			}
            if (_affectFX.isReleasable)
            {
				_fxList.Add(_affectFX);
			}
		}
	}

    /// <summary>
    /// Releasing on activation clears FX left over from a previous use of this object.
    /// </summary>
    public override void Activate()
    {
		base.Activate();

        if (_fxList.Count > 0)
        {
            for (int i = 0; i < _fxList.Count; i++)
            {
                _fxList[i].Release();
            }
            _fxList.Clear();
            _fxList.TrimExcess();
        }
	}
	
	//---------------------------------------------------------------------------------------------------
	public override void Deactivate()
    {

        // Teardown runs before base.Deactivate: collider and proxy stop, the modifier and
        // abilities are cleared, ping handlers and events are removed, and references are dropped
        // so a reused affect starts with no source or destination. Start and stop handlers stay
        // subscribed; InitializeAffect removes them before adding them again.
        if (null != _affectCollider)
        {
            _affectCollider.enabled = false;
        }

        if (null != _affectProxy)
        {
            _affectProxy.delagateMediator = null;
            _affectProxy.enabled = false;
        }
		
		modifierComponent.Clear();
		
        abilityComponent.onAbilityComponentPingUp -= OnAffectAbilityPingUp;
        abilityComponent.onAbilityComponentPingDown -= OnAffectAbilityPingDown;
		abilityComponent.RemoveAllAbilities();
		abilityComponent.Clear();

        onAffectPingDown = null;
        onAffectPingUp = null;
		
		_destinationEntity = null;
		_sourceEntity = null;
		
		// Moves the object out of the destination's hierarchy and back to the affects container.
		this.info.transform.parent = this.affectsContainer;

        if (_fxList.Count > 0)
        {
            for (int i = 0; i < _fxList.Count; i++)
            {
                _fxList[i].Release();
            }
            _fxList.Clear();
            _fxList.TrimExcess();
        }

		// Cancels any pending position reset so Update does not move the object after it is
		// reused.
		_updateCollider = false;
		
		base.Deactivate();
	}
	
	/// <summary>
	/// Prepares the affect before ApplyToEntityBy: resets position, turns off collider and proxy,
	/// and loads the modifier and abilities.
	/// </summary>
	public void InitializeAffect(Modifier modifier, List<IAbility> abilities, int abPriority)
	{
        this.info.transform.localPosition = Vector3.zero;

        if (null != _affectCollider)
        {
            _affectCollider.enabled = false;
        }
		
        if (null != _affectProxy)
        {
            _affectProxy.delagateMediator = null;
            _affectProxy.enabled = false;
        }
		
		// Negative priorities become 0 and others pass through: -3 gives 0, 5 gives 5.
		priority = Mathf.Clamp(abPriority, 0, abPriority);
		
		if(null != modifier)
		{
			// Gold and EnemyType fields are stripped before the modifier goes into this affect's
			// component, so they are not carried by its own modifier.
			modifier.RemoveField(ModifierFieldTypes.Gold);
            modifier.RemoveField(ModifierFieldTypes.EnemyType);
			modifier.parentComponent = modifierComponent;
			modifierComponent.ApplyModifier(modifier, true);
		}
		
        // The ability list is replaced only when new abilities are given; with none, the component
        // is left as it is.
        if (abilities != null && abilities.Count > 0)
        {
            abilityComponent.Clear();
			abilityComponent.AddAbilities(abilities, true);
			
            // Each handler is removed before being added, so repeated initialisation of a reused
            // affect leaves one subscription instead of several.
            abilityComponent.onAbilityComponentStart -= OnAffectAbilityStart;
            abilityComponent.onAbilityComponentStart += OnAffectAbilityStart;
            abilityComponent.onAbilityComponentStop -= OnAffectAbilityStop;
            abilityComponent.onAbilityComponentStop += OnAffectAbilityStop;
			
            abilityComponent.onAbilityComponentPingUp -= OnAffectAbilityPingUp;
            abilityComponent.onAbilityComponentPingUp += OnAffectAbilityPingUp;
            abilityComponent.onAbilityComponentPingDown -= OnAffectAbilityPingDown;
            abilityComponent.onAbilityComponentPingDown += OnAffectAbilityPingDown;
		}
	}

    /// <summary>
    /// Does nothing unless both entities are given. Otherwise it moves under the destination,
    /// settles same-type ability conflicts against the destination's active affects, sets up mutual
    /// blocking, then adds itself and applies its modifier, so conflicts are settled before the
    /// modifier is pushed.
    /// </summary>
    public void ApplyToEntityBy(IAffectable destinationEntity, IGameEntity sourceEntity)
    {
		if(destinationEntity != null && sourceEntity != null)
		{
			this.info.transform.parent = destinationEntity.info.transform;
			this.info.transform.localPosition =  Vector3.zero;	
			
			_destinationEntity = destinationEntity;
			_sourceEntity = sourceEntity;
			
			abilityComponent.WarmUp();

            if (abilityComponent.HasAbilities())
            {
                for (int j = (abilityComponent.abilities.Count - 1); j >= 0; j--)
                {
                    if (!abilityComponent.abilities[j].Deactivated)
                    {
                        for (int i = (Destination.Affects.Count - 1); i >= 0; i--)
                        {
                            if (!Destination.Affects[i].isActive)
                            {
                                continue;
                            }

                            IAbility ability1 = Destination.Affects[i].abilityComponent.GetAbilityWithType(abilityComponent.abilities[j].AbilityType);

                            // A stopped ability (an Attack one after its ping down) is not
                            // there to replace: it fires again with the hit (GetAppliedModifier).
                            if (null != ability1 && !ability1.Deactivated && ability1.wasApplied && ability1.IsWorking)
                            {
                                // The new ability ranks higher: the existing one is pinged down
                                // and its parent component's AbilityPingDownHandler is invoked, so
                                // the new ability takes over that type.
                                if (abilityComponent.abilities[j].CompareTo(ability1) > 0)
                                {
                                    ability1.PingDown(true);
                                    ability1.parentComponent.AbilityPingDownHandler(ability1, EventArgs.Empty);
                                }
                                else
                                {

                                    // The new ability ranks lower: it is switched off and the
                                    // existing one keeps working.
                                    if (abilityComponent.abilities[j].CompareTo(ability1) < 0)
                                    {
                                        abilityComponent.abilities[j].Deactivate();
                                    }
                                    else
                                    {
                                        // Equal rank with a zone shooter as either source: the new
                                        // ability is dropped, but the existing affect takes the
                                        // new source as its own and so stays on under the latest
                                        // applier.
                                        if (Destination.Affects[i].Source is ZoneMagicShooter || Destination.Affects[i].Source is ZoneShooter)
                                        {
                                            abilityComponent.abilities[j].Deactivate();
                                            Destination.Affects[i]._sourceEntity = sourceEntity;
                                        }
                                        else
                                        {
                                            if (Source is ZoneMagicShooter || Source is ZoneShooter)
                                            {
                                                abilityComponent.abilities[j].Deactivate();
                                                Destination.Affects[i]._sourceEntity = sourceEntity;
                                            }
                                            else
                                            {
                                                // Equal rank otherwise: the existing ability decides
                                                // through ReplaceAbility, and the new one is
                                                // switched off only when that returns true.
                                                if (ability1.ReplaceAbility(abilityComponent.abilities[j]))
                                                {
                                                    abilityComponent.abilities[j].Deactivate();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

			// Blocking pass: own abilities block one another, own abilities block those of each
			// existing affect, and each existing affect's abilities block the own ones with the
			// last argument set to true.
			if(abilityComponent.HasAbilities())
			{
				for (int i = (abilityComponent.abilities.Count - 1); i >= 0; i--)
				{
					abilityComponent.BlockAbilitiesByAbility(abilityComponent.abilities[i],true, false);
				}
				
				for (int i = (Destination.Affects.Count - 1); i >= 0; i--)
				{					
					for (int j = (abilityComponent.abilities.Count - 1); j >= 0; j--)
					{
						Destination.Affects[i].abilityComponent.BlockAbilitiesByAbility(abilityComponent.abilities[j],true, false);

                        for (int k = (Destination.Affects[i].abilityComponent.abilities.Count - 1); k >= 0; k--)
                        {
                            abilityComponent.BlockAbilitiesByAbility(Destination.Affects[i].abilityComponent.abilities[k], true, true);
                        }
					}					
				}
			}
									
			// Added only after the conflict and blocking passes, and followed by the first
			// application of this affect's modifier.
			_destinationEntity.AddAffect(this);
			ApplyAffectModifier(modifierComponent.currentModifier);
		}	
	}
	
	/// <summary>
	/// Builds the modifier that reaches the destination: the given one or an empty one, plus
	/// damage-type modifiers matched against the enemy's damage flags, then passed through every
	/// active affect on the destination via GetAppliedModifier. Nothing happens while the affect is
	/// inactive.
	/// </summary>
	public void ApplyAffectModifier(Modifier affectModifier)
    {
		if(isActive)
		{
			Modifier finalAffectModifier = ((null != affectModifier)? affectModifier : new Modifier());
			Modifier damageTypesModifier = null;
			
			// currentModifier is only used to find damage types; with an empty final modifier it
			// falls back to the source's current modifier.
			Modifier currentModifier = null;
			if(null != finalAffectModifier && !finalAffectModifier.IsEmpty)
			{
				currentModifier = finalAffectModifier;
			}
			else if (this.Source is GameEntity)
			{
				currentModifier = Source.modifierComponent.currentModifier;
			}
			
			if( null != currentModifier && this.Destination is BaseEnemyEntity)
			{
				foreach (var mField in currentModifier.fields.Values)
				{
					if(mField.damageTypes != null)
					{
						for (int i = mField.damageTypes.Count() - 1; i >= 0; i--)
						{
							// A damage type counts only if its flag is set in the enemy's
							// enemyDamageBitFlag; each match adds the modifier for that type from
							// ResourceManager.
							if (FlagsHelper.IsSet<DamageTypeBitFlags>(((BaseEnemyEntity)(this.Destination)).enemyDamageBitFlag,mField.damageTypes[i].type))
							{
								Modifier toAddModifier = ResourceManager.Instance.DamageTypes.GetModifierForType(mField.damageTypes[i].type);
								
								if(null != toAddModifier)
								{
									if(null == damageTypesModifier)
									{
										damageTypesModifier = toAddModifier;
									}
									else
									{
										damageTypesModifier += toAddModifier;
									}
								}
							}
						}
					}
				}
			}
			
			// Damage-type modifiers are merged only into a non-empty final modifier; with an empty
			// one they are still handed to GetAppliedModifier below.
			if(null != finalAffectModifier && !finalAffectModifier.IsEmpty && null != damageTypesModifier)
			{
				finalAffectModifier += damageTypesModifier;
			}

			// Each active affect may rewrite the modifier, and the output of one is the input of
			// the next, walking from the last affect to the first.
			for (int i = (Destination.Affects.Count - 1); i >= 0; i--)
            {
                if (Destination.Affects[i].isActive)
                {
                    finalAffectModifier = Destination.Affects[i].abilityComponent.GetAppliedModifier(finalAffectModifier, damageTypesModifier);
                }
            }

			if(!Destination.modifierComponent.isNotAffectable)
			{
				// Magic damage is recorded only when the direct source is an Affect. The chain of
				// affect sources is followed to its root, and if that is a BaseMagicShooter and
				// the final modifier has a Health field, the absolute value is reported under the
				// shooter's parent entity name; a modValue of -40 records 40.
				IGameEntity finalSource = _sourceEntity;
				
				if(finalSource is Affect)
				{
					finalSource = this._sourceEntity;
					while (finalSource is Affect)
					{
						finalSource = ((Affect)(finalSource))._sourceEntity;
					}
					if (finalSource is BaseMagicShooter)
					{
						BaseMagicShooter newSource = (BaseMagicShooter)finalSource;
						ModifierField mf = finalAffectModifier.GetFieldByType(ModifierFieldTypes.Health);
						
						if(mf != null)
						{
							if(GameManager.Instance.SessionState != null)
							{
								GameManager.Instance.SessionState.MagicDamage(newSource.parentEntity.entitySL.name, Math.Abs(mf.modValue));
							}
						}
					}
				}
				
				// An empty modifier is not applied.
				if(finalAffectModifier.fields.Count > 0)
				{
					Destination.modifierComponent.ApplyModifier(finalAffectModifier, false);
				}
			}
		}
	}
		
	/// <summary>
	/// Reverses what this affect put on the destination. With abilities, it first lifts blocks its
	/// abilities placed on the destination's affects, and the modifier to remove becomes the one
	/// the ability component reports as unapplied instead of its own current modifier.
	/// </summary>
	public void UnapplyAffectModifier()
    {
		Modifier undateModifier = modifierComponent.currentModifier;
		List<Affect> affectCollection = new List<Affect>();
		
		if(abilityComponent.HasAbilities())
		{
			for (int j = 0; j < Destination.Affects.Count; j++)
			{
				for (int i = 0; i < abilityComponent.abilities.Count; i++)
				{
					if (Destination.Affects[j].abilityComponent.BlockAbilitiesByAbility(abilityComponent.abilities[i], false, false))
					{
						affectCollection.Add(Destination.Affects[j]);
					}
				}
			}			
			undateModifier = abilityComponent.GetUnappliedModifier();
		}
		
		affectCollection.Clear();
		affectCollection.TrimExcess();
		
		if(Destination != null)
		{
			Destination.modifierComponent.UnapplyModifier(undateModifier);
		}
	}

    /// <summary>
    /// Raises the affect's event again with this affect as sender; the original sender and
    /// arguments are not passed on.
    /// </summary>
    public void AbilityPingUpHandler(object sender, EventArgs args)
    {
        if (this.onAffectPingUp != null)
        {
            this.onAffectPingUp(this, EventArgs.Empty);
        }
	}

    public void AbilityPingDownHandler(object sender, EventArgs args)
    {
        if (this.onAffectPingDown != null)
        {
            this.onAffectPingDown(this, EventArgs.Empty);
        }
	}
	
	/// <summary>
	/// True only for an active affect whose abilities are all deactivated, or that has none; an
	/// inactive affect returns false.
	/// </summary>
	public bool CheckAffectReadyToDeactive()
    {
		if(isActive)
		{
			if(abilityComponent.abilities.Count > 0)
			{
				for (int i = abilityComponent.abilities.Count-1; i >= 0; i--)
				{				
					if (!abilityComponent.abilities[i].Deactivated)
					{						
						return false;
					}
				}
				return true;
			}
			else
			{							
				 return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Passes LoseFocus only to abilities that are currently working.
	/// </summary>
	public virtual void LoseFocus()
    {
        IEnumerable<IAbility> abs = from ab in abilityComponent.abilities where ab.IsWorking == true select ab;
        foreach(IAbility a in abs)
        {
            a.LoseFocus();
        }
	}
	
	/// <summary>
	/// Lighter than Deactivate: clears modifier, events and abilities but leaves collider, FX,
	/// parent and the source and destination references in place.
	/// </summary>
	public void RemoveAffect()
    {
		modifierComponent.Clear();
		onAffectPingDown = null;
		onAffectPingUp = null;
		
		if(abilityComponent.HasAbilities())
		{
			abilityComponent.RemoveAllAbilities();
		}
	}
	
    /// <summary>
    /// Ability start and stop are forwarded to the destination as they happen.
    /// </summary>
    private void OnAffectAbilityStart(object sender, EventArgs e)
    {
        Destination.OnAbilityStart(sender as IAbility);
	}
	
    private void OnAffectAbilityStop(object sender, EventArgs e)
    {
        Destination.OnAbilityStop(sender as IAbility);
	}
	
    /// <summary>
    /// On ping up the modifier is rebuilt from an empty one, so what reaches the destination comes
    /// from the active affects' GetAppliedModifier. The ability is pinged up again unless it has no
    /// trigger and a passive lifecycle.
    /// </summary>
    private void OnAffectAbilityPingUp(object pingAbility, EventArgs args)
    {
		IAbility ability = pingAbility as IAbility;
		ApplyAffectModifier(null);

		if(Destination != null)
		{
			Destination.OnAbilityPingUp(ability);
		}
		
		if(null != ability)
		{
			if(ability.settings.trigger != AbilityTriggers.None || ability.Lifecycle != AbilityLifecycle.Passive)
			{
				ability.PingUp(false);
			}
		}
	}

    /// <summary>
    /// Unapplies before telling the destination; abilities with the Attack trigger stay usable
    /// after their ping down, while all others are deactivated first.
    /// </summary>
    private void OnAffectAbilityPingDown(object pingAbility, EventArgs args)
    {		
		IAbility ability = pingAbility as IAbility;
		
		UnapplyAffectModifier();
		
		if(Destination != null)
		{
			Destination.OnAbilityPingDown(ability);
		}
		
		if(ability.settings.trigger != AbilityTriggers.Attack)
		{
			ability.Deactivate();
		}

        ability.PingDown(false);
	}

	/// <summary>
	/// Orders affects by ascending priority, matching IComparable.CompareTo; equal priorities
	/// compare as 0.
	/// </summary>
	private class sortAffectAscendingHelper: IComparer, IComparer<Affect>
    {
        int IComparer.Compare(object a, object b)
        {
            Affect entityA = (Affect)a;
            Affect entityB = (Affect)b;
            if (entityA.priority > entityB.priority)
            {
                return 1;
            }
            if (entityA.priority < entityB.priority)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        int IComparer<Affect>.Compare(Affect a, Affect b)
        {
            return ((IComparer)this).Compare(a, b);
        }
    }

    public static IComparer<Affect> sortAffectAscending()
    {
        return (IComparer<Affect>)new sortAffectAscendingHelper();
    }

    /// <summary>
    /// An argument that is not an Affect fails the cast; otherwise it ranks by priority, so
    /// priority 2 against 5 gives -1.
    /// </summary>
    int IComparable.CompareTo(object obj)
    {
        Affect affect = (Affect)obj;
        if (this.priority > affect.priority)
        {
            return 1;
        }

        if (this.priority < affect.priority)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Two affects are equal when they share source, destination and ability component as compared
    /// with !=; whether they are the same Affect object does not matter.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;

        Affect a = obj as Affect;
        if ((System.Object)a == null)
            return false;

		if (this.Source != a.Source)
			return false;

		if (this.Destination != a.Destination)
			return false;

		if(this.abilityComponent != a.abilityComponent)
			return false;
		
        return true;
    }
		
	/// <summary>
	/// Hashes only the ability component, which Equals requires to match.
	/// </summary>
	public override int GetHashCode()
    {
		return abilityComponent.GetHashCode();
	}
	
    /// <summary>
    /// Casting to object keeps the null checks from calling these operators recursively; two nulls
    /// are equal, and null never equals an instance.
    /// </summary>
    public static bool operator !=(Affect operand1, Affect operand2)
    {
        if ((System.Object)operand1 == null)
            return !((System.Object)operand2 == null);
        return !operand1.Equals(operand2);
    }

    public static bool operator ==(Affect operand1, Affect operand2)
    {
        if ((System.Object)operand1 == null)
            return (System.Object)operand2 == null;
        return operand1.Equals(operand2);
    }
}
