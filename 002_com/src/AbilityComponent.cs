/*
 * Holds a Unity game entity's list of IAbility objects, relays their start, stop and ping events
 * through its own four events, and drives them every frame. Abilities arrive as ready instances or
 * as AbilitySL descriptions; for descriptions, the settings are cloned and an instance is taken
 * from GameManager.Instance.AbilityPool by matching its runtime type name. Update ticks the live
 * abilities and removes the deactivated ones through RemoveAbility, which unhooks the handlers and
 * calls Release. So most removal paths here only deactivate, and the actual removal waits for the
 * next update. GetAppliedModifier starts or pings abilities when an incoming modifier lowers
 * health and folds their effects into it, while the Clone family builds detached pooled copies.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;


/// <summary>
/// Equals and the == and != operators are overridden to compare ability types, so comparing two
/// components with == checks their contents rather than their identity.
/// </summary>
public class AbilityComponent : GameEntityComponent, IGameEntityComponent
{
	#region events

	/// <summary>
	/// Each relayed event passes the original ability as sender with EventArgs.Empty; Deactivate
	/// clears only the two ping events, so Start and Stop subscribers survive it.
	/// </summary>
	public event EventHandler 	onAbilityComponentStart;
	public event EventHandler 	onAbilityComponentStop;
	public event EventHandler 	onAbilityComponentPingUp;
	public event EventHandler 	onAbilityComponentPingDown;

	#endregion

	#region methods

	/// <summary>
	/// If the list or default modifier already exist, they are emptied in place rather than
	/// replaced; TrimExcess also releases the list's spare capacity.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		if( null == _abilities )
			_abilities = new List<IAbility>();
		else
		{
			_abilities.Clear();
			_abilities.TrimExcess();
		}

		if( null == _defaultModifier )
			_defaultModifier = new Modifier();
		else
			_defaultModifier.Clear();
	}

    /// <summary>
    /// The handlers are public because GetAppliedModifier calls AbilityPingDownHandler on another
    /// affect's component to relay a ping-down it caused there.
    /// </summary>
    public void AbilityStartHandler( object sender, EventArgs args )
	{
        if( onAbilityComponentStart != null )
            onAbilityComponentStart( sender, EventArgs.Empty );
	}

    public void AbilityStopHandler( object sender, EventArgs args )
	{
        if( onAbilityComponentStop != null )
            onAbilityComponentStop( sender, EventArgs.Empty );
	}

    public void AbilityPingUpHandler( object sender, EventArgs args )
	{
        if( onAbilityComponentPingUp != null )
            onAbilityComponentPingUp( sender, EventArgs.Empty );
	}

    public void AbilityPingDownHandler( object sender, EventArgs args )
	{
        if( onAbilityComponentPingDown != null )
            onAbilityComponentPingDown( sender, EventArgs.Empty );
	}

    /// <summary>
    /// Without withReplace the abilities are appended after the existing ones; no duplicate check
    /// is made, so adding the same instance twice puts it in the list twice.
    /// </summary>
    public void AddAbilities( List<IAbility> abilities, bool withReplace )
	{
		if( withReplace )
		{
			if( null == _abilities )
				_abilities = new List<IAbility>();
			else
			{
				_abilities.Clear();
				_abilities.TrimExcess();
	        }
	    }

		for( int i = 0; i < abilities.Count; ++i )
			AddAbility( abilities[i] );
	}

    /// <summary>
    /// Each description goes through AddAbility(AbilitySL), so the list holds pooled instances with
    /// cloned settings, never the caller's AbilitySL objects.
    /// </summary>
    public void AddAbilities( AbilitySL[] abilities, bool withReplace )
	{
		if( withReplace )
		{
			if( null == _abilities )
				_abilities = new List<IAbility>();
			else
			{
				_abilities.Clear();
				_abilities.TrimExcess();
	        }
	    }

		for( int i = 0; i < abilities.Length; ++i )
			AddAbility( abilities[i] );
	}

	/// <summary>
	/// Removing each handler before adding it keeps it attached once even if this ability was
	/// hooked to this component before, so its events are not relayed twice.
	/// </summary>
	public void AddAbility( IAbility ability )
	{
		ability.onAbilityStart -= AbilityStartHandler;
		ability.onAbilityStart += AbilityStartHandler;

		ability.onAbilityStop -= AbilityStopHandler;
		ability.onAbilityStop += AbilityStopHandler;

		ability.onAbilityPingUp -= AbilityPingUpHandler;
		ability.onAbilityPingUp += AbilityPingUpHandler;
		
		ability.onAbilityPingDown -= AbilityPingDownHandler;
		ability.onAbilityPingDown += AbilityPingDownHandler;

        ability.parentComponent = this;
		
		_abilities.Add( ability );
	}

	/// <summary>
	/// Unlike the single-argument overload, the handlers are attached without a prior removal, and
	/// the list is used as it is.
	/// </summary>
	public void AddAbility( IAbility ability, bool isEnchanting )
	{
		ability.onAbilityStart += AbilityStartHandler;
		
        ability.onAbilityStop += AbilityStopHandler;

		ability.onAbilityPingUp += AbilityPingUpHandler;

		ability.onAbilityPingDown += AbilityPingDownHandler;
        
		ability.parentComponent = this;

		ability.IsEnchanting = isEnchanting;

		_abilities.Add( ability );
	}
	
	/// <summary>
	/// The pool is searched for a free object whose runtime class name is "Ability" plus the enum
	/// name, so abilityType X selects a class named AbilityX; the cloned settings are passed as
	/// constructor arguments.
	/// </summary>
	public void AddAbility( AbilitySL ability )
	{
	    AbilitySettingsSL cloneSettings = ability.settings.CloneSettings();

		Ability newAbility = GameManager.Instance.AbilityPool
			.GetFreeObject(
				( ab ) => ab.GetType().Name == ( "Ability" + ability.settings.abilityType.ToString() ),
				new object[] { cloneSettings }
			);

		// Assigning the clone again makes the instance hold these settings whether the pool
		// created it or returned an existing object.
		newAbility.settings = cloneSettings;

	    // Clearing Deactivated matters because Update removes any deactivated ability on the next
	    // frame.
	    newAbility.Deactivated = false;
	    
	    newAbility.parentComponent = this;

		newAbility.onAbilityStart += AbilityStartHandler;

		newAbility.onAbilityStop += AbilityStopHandler;

		newAbility.onAbilityPingUp += AbilityPingUpHandler;

		newAbility.onAbilityPingDown += AbilityPingDownHandler;

		_abilities.Add( newAbility );
	}
	
	/// <summary>
	/// This overload also creates the list when it is still null, so it can run before Awake or
	/// onReset.
	/// </summary>
	public void AddAbility( AbilitySL ability, bool isEnchanting )
	{
	    if( null == _abilities )
        	_abilities = new List<IAbility>();

	    AbilitySettingsSL cloneSettings = ability.settings.CloneSettings();
	    
		Ability newAbility = GameManager.Instance.AbilityPool
			.GetFreeObject(
				( ab ) => ab.GetType().Name == ( "Ability" + ability.settings.abilityType.ToString() ),
				new object[] { cloneSettings }
			);
		
		newAbility.settings = cloneSettings;

		newAbility.Deactivated = false;
		
		newAbility.parentComponent = this;
		
		newAbility.IsEnchanting = isEnchanting;
		
        newAbility.onAbilityStart += AbilityStartHandler;

        newAbility.onAbilityStop += AbilityStopHandler;

        newAbility.onAbilityPingUp += AbilityPingUpHandler;

        newAbility.onAbilityPingDown += AbilityPingDownHandler;

		_abilities.Add( newAbility );
	}

	/// <summary>
	/// Returns false, and changes nothing, when the list is null or does not contain the ability;
	/// otherwise the four relays are unhooked, Release is called, and the entry is removed.
	/// </summary>
	public bool RemoveAbility( IAbility ability )
	{
		if( ( null != _abilities ) && ( _abilities.Contains( ability ) ) )
		{
			ability.onAbilityStart -= AbilityStartHandler;
			ability.onAbilityStop -= AbilityStopHandler;
			ability.onAbilityPingUp -= AbilityPingUpHandler;
			ability.onAbilityPingDown -= AbilityPingDownHandler;

			ability.Release();

			_abilities.Remove( ability );
			return true;
		}

		return false;
	}

	/// <summary>
	/// Matching is by exact type equality; matches are collected first and removed in a second pass
	/// because removing by index while scanning would skip the element after each removal. It
	/// returns true whenever the list exists, even if nothing matched.
	/// </summary>
	public bool DiscardAbility( AbilityTypes abilityType )
	{
		if( null != _abilities )
		{
            List<IAbility> toRemove = new List<IAbility>();

			for( int i = 0; i < _abilities.Count; i++ )
			{
				if( _abilities[i].AbilityType == abilityType )
				{
					if( !_abilities[i].Deactivated )
	                    _abilities[i].Deactivate();

					toRemove.Add( abilities[i] );
				}
			}

			for( int i = 0; i < toRemove.Count; i++ )
			{
				RemoveAbility( toRemove[i] );
			}
			toRemove.Clear();

            toRemove.TrimExcess();

			return true;
		}

		return false;
	}

    public void RemoveAbilityWithTypes( AbilityTypes type )
	{
		if( HasAbilities() )
		{
			// Works on an array snapshot and uses a flag test, so one call can hit several types;
			// abilities are only deactivated here and leave the list on the next Update.
			Ability[] abils = new Ability[ abilities.Count ];

			abilities.CopyTo( abils );

			for( int i = 0; i < abils.Length; i++ )
				if( abils[i].AbilityType.IsSet( type ) )
	                    abils[i].Deactivate();
		}
	}

	/// <summary>
	/// Same two-pass pattern as DiscardAbility: every ability is deactivated first, then each is
	/// removed through RemoveAbility.
	/// </summary>
	public void RemoveAllAbilities()
	{
		if( HasAbilities() )
		{
		    List<IAbility> toRemove = new List<IAbility>();

			for( int i = 0; i < _abilities.Count; ++i )
			{
	            if( !_abilities[i].Deactivated )
	                _abilities[i].Deactivate();

				toRemove.Add( abilities[i] );
			}

			for( int i = 0; i < toRemove.Count; i++ )
            {
                IAbility ability = toRemove[i];

                RemoveAbility( ability );
			}
			toRemove.Clear();

            toRemove.TrimExcess();
		}
	}

    public override void WarmUp()
    {
        base.WarmUp();
        
        if( HasAbilities() )
            for( int i = 0; i < abilities.Count; ++i )
                abilities[i].WarmUp();
    }

    /// <summary>
    /// Abilities already marked wasUnapplied are skipped; the rest are removed by Update
    /// afterwards.
    /// </summary>
    public void DeactivateAllAbilities()
    {
        if( HasAbilities() )
            for( int i = 0; i < abilities.Count; ++i )
                if( !abilities[i].wasUnapplied )
                    abilities[i].Deactivate();
    }

	/// <summary>
	/// Ping subscribers are dropped before base deactivation; the Start and Stop events keep
	/// theirs.
	/// </summary>
	public override void Deactivate()
	{
        onAbilityComponentPingUp = null;

        onAbilityComponentPingDown = null;

		base.Deactivate();
	}

	public override void Update()
	{
		base.Update();
		
		// The two conditions and the loop are nested without braces, so abilities tick only in the
		// Play state unless updateOnPauseState is set.
		if( GameManager.Instance.currentGameState == GameStates.Play || updateOnPauseState )
		if( null != _abilities )
		for( int i = 0; i < _abilities.Count; ++i )
		{
            if( !_abilities[i].Deactivated )
            {
			    _abilities[i].Update();
            }
		    else
            {
                // Deactivated abilities are dropped here, so a Deactivate call elsewhere takes
                // effect on the next update; the index steps back so the next one still updates.
                RemoveAbility(_abilities[i--]);
            }
		}
	}

    /// <summary>
    /// Abilities waiting for ping-down or deactivated are skipped. An Attack- or None-triggered
    /// ability that is not yet working pings up when the incoming Health change is negative, for
    /// example -5; one already working gets Start() instead. Modifier is passed by ref, so an
    /// ability may substitute a different instance, and the return value carries whichever one
    /// results.
    /// </summary>
    public Modifier GetAppliedModifier( Modifier modifierToApply, Modifier damageModifier )
    {
    	for( int i = 0; i < _abilities.Count; i++ )
    	{
			var ability = _abilities[i];

            if( ability.WaitForPingDown || ability.Deactivated )
                continue;

			if( ability.settings.trigger == AbilityTriggers.Attack ||
				ability.settings.trigger == AbilityTriggers.None )
			{
		        if( modifierToApply.HasModifierField( ModifierFieldTypes.Health ) )
		        {
					if( modifierToApply.fields[ModifierFieldTypes.Health].modValue < 0 )
					{
			            if( !ability.IsWorking )
			            {
			                // An Attack ability on an Affect competes with abilities of the same
			                // type on the other active affects of the same destination: if
			                // CompareTo is greater, the rival is pinged down and its component
			                // relays it; otherwise this ability is deactivated.
			                if( ability.settings.trigger == AbilityTriggers.Attack &&
			                    Owner is Affect )
			                {
		                        foreach( Affect currAffect in ( (Affect)Owner ).Destination.Affects )
		                        {
		                            if( !currAffect.isActive )
		                                continue;

		                            IAbility currAffectAbility = currAffect.abilityComponent.GetAbilityWithType( ability.AbilityType );

		                            if( ( currAffectAbility != null ) && ( !currAffectAbility.Deactivated ) && ( currAffectAbility != ability ) )
		                            {
		                                if( ability.CompareTo( currAffectAbility ) > 0 )
		                                {
		                                    currAffectAbility.PingDown(false);
		                                    currAffectAbility.parentComponent
		                                                     .AbilityPingDownHandler( currAffectAbility, EventArgs.Empty );
		                                }
		                                else if( ability.CompareTo( currAffectAbility ) <= 0 )
		                                {
		                                    ability.Deactivate();
		                                }
		                            }
		                        }
		                    }

							ability.PingUp(true);
						}
						else
							ability.Start();
		            }
		        }
		    }

		    // Blocked abilities contribute nothing. A replaced ability still applies only if it is
		    // a Ticker, and single-shot kinds ping back up with false after applying.
		    if( ability.WaitForPingUp )
		    {
                if( !ability.blocked )
                {
                    if( ability.wasReplaced )
                    {
                        if( AbilityLifecycle.Ticker == ability.Lifecycle )
                            ability.ApplyToModifier( ref modifierToApply, damageModifier );
                    }
                    else
	                    ability.ApplyToModifier( ref modifierToApply, damageModifier );

                    //	For non-ticker singleshot abilities
				    if
				    (
					    ability.settings.trigger == AbilityTriggers.Attack ||
					    AbilityLifecycle.Timer == ability.Lifecycle ||
					    ( ability.settings.trigger == AbilityTriggers.None &&
					    AbilityLifecycle.Passive == ability.Lifecycle )
				    )
				        ability.PingUp( false );
				}
			}
        }

        return modifierToApply;
    }

	/// <summary>
	/// Builds a fresh inverse modifier from every ability that is waiting for ping-down, whether or
	/// not it is deactivated.
	/// </summary>
	public Modifier GetUnappliedModifier()
	{
        Modifier inverseModifier = new Modifier();

    	for( int i = 0; i < _abilities.Count; i++ )
    	{
	        if( _abilities[i].WaitForPingDown )
				_abilities[i].UnapplyFromModifier( ref inverseModifier );
		}

		return inverseModifier;
    }

	public bool HasAbilities()
	{
	    return ( null != _abilities ) && ( 0 < _abilities.Count );
	}

	/// <summary>
	/// Matches exact types and counts notReplaceable and deactivated abilities, unlike
	/// GetAbilityWithType.
	/// </summary>
	public bool HasAbilityWithType( AbilityTypes type )
	{
		for( int i = 0; i < _abilities.Count; i++ )
			if( _abilities[i].AbilityType == type )
				return true;

		return false;
	}
	
	/// <summary>
	/// Any ability with a positive tickDuration or durationSeconds counts as a timer.
	/// </summary>
	public bool HasTimerAbility()
	{
		for( int i = 0; i < _abilities.Count; i++ )
			if ( _abilities[i].settings.tickDuration > 0 || _abilities[i].settings.durationSeconds > 0 )
				return true;
		
		return false;
	}

	/// <summary>
	/// Only the first replaceable match is deactivated, and it leaves the list on the next Update.
	/// </summary>
	public void DeactivateAbilityWithType( AbilityTypes abilityType )
	{
		IAbility ability = GetAbilityWithType( abilityType );
		
		if( null != ability )
			ability.Deactivate();
	}

	/// <summary>
	/// Returns the first match in list order whose type equals the argument and that is not
	/// notReplaceable, or null; it may return a deactivated ability that Update has not removed
	/// yet.
	/// </summary>
	public IAbility GetAbilityWithType( AbilityTypes abilityType )
	{
		return 
    		_abilities
    		.Where( ( ab ) => ab.AbilityType == abilityType )
    		.Where( ( ab ) => !ab.notReplaceable )
    		.FirstOrDefault();
	}
	
	public IAbility GetAnyAbilityWithType( AbilityTypes abilityType )
	{
		return 
    		_abilities
    		.Where( ( ab ) => ab.AbilityType == abilityType )
    		.FirstOrDefault();
	}

	/// <summary>
	/// Candidates are abilities whose type is in the blocker's mask and whose blocked state differs
	/// from the one requested. When blocking, a Timer blocker either deactivates them (onExistent)
	/// or marks them blocked with its type, and other blockers deactivate non-Attack abilities on
	/// lower-priority affects. When unblocking, only abilities blocked by this blocker's type are
	/// released.
	/// </summary>
	public bool BlockAbilitiesByAbility( IAbility blocker, bool block, bool onExistent )
	{
        if( blocker.blockAbilitiesOnApply.IsSet( AbilityTypes.Unknown ) )
			return false;

        if( block && !blocker.CouldBeApplied )
            return false;

		List<IAbility> blocked = new List<IAbility>();

		for( int i = 0; i < _abilities.Count; ++i )
			if
			(
				blocker.blockAbilitiesOnApply.IsSet( _abilities[i].AbilityType ) &&
				_abilities[i].blocked != block
			)
				blocked.Add( _abilities[i] );

		bool opResult = false;

        for( int i = 0; i < blocked.Count; ++i )
        {
        	if( block )
			{
                if( AbilityLifecycle.Timer == blocker.Lifecycle )
                {
                    if( onExistent )
                        blocked[i].Deactivate();
                    else
                    {
				        blocked[i].blockerType = blocker.AbilityType;

                        blocked[i].blocked = true;

                        opResult = true;
                    }
                }
                else if( blocked[i].parentComponent.parentAffect.priority < blocker.parentComponent.parentAffect.priority &&
                         blocked[i].settings.trigger != AbilityTriggers.Attack )
					blocked[i].Deactivate();
			}
			else
			{
                if( blocked[i].blockerType != blocker.AbilityType )
                    continue;

		        blocked[i].blockerType = AbilityTypes.Unknown;

		        blocked[i].blocked = false;

                opResult = true;
			}
        }

        // Unblocking with no candidates counts as success; otherwise true means at least one
        // ability was marked or released, so a non-Timer block that only deactivates returns
        // false.
        if( ( blocked.Count == 0 ) && !block )
			return true;

		return opResult;
	}

	/// <summary>
	/// The ModifierComponent lookup happens only while the cached field is null. Existing abilities
	/// are reset in place and kept, and parentAffect changes only when the owner is an Affect.
	/// </summary>
	protected override void onReset()
	{
		base.onReset();

		if( null == _modifierComponent )
		    _modifierComponent = Owner.LookupComponentByType<ModifierComponent>();

		if( null != _abilities )
		{
			for ( int i = 0; i < _abilities.Count; i++ )
                _abilities[i].Reset();
		}
		else if( null == _abilities )
        	_abilities = new List<IAbility>();
		else
		{
			_abilities.Clear();
			_abilities.TrimExcess();
		}

        if( Owner is Affect )
            parentAffect = Owner as Affect;
	}

	/// <summary>
	/// The copies are neither hooked to this component's handlers nor given a parentComponent; an
	/// empty component yields a new empty list.
	/// </summary>
	public List<IAbility> Clone()
	{
		if( abilities.Count > 0 )
		{
			List<IAbility> returnAbilitiesList = new List<IAbility>();

			for( int i = 0; i < _abilities.Count; ++i )
			{
				AbilitySettingsSL cloneableSettings = _abilities[i].settings.CloneSettings();

				IAbility newAbility = GameManager.Instance.AbilityPool
            		.GetFreeObject(
            			( ab ) => ab.GetType().Name == ( "Ability" + _abilities[i].settings.abilityType.ToString() ),
            			new object[] { cloneableSettings }
            		);

	            newAbility.settings = cloneableSettings;

	            newAbility.Deactivated = false;

            	returnAbilitiesList.Add( newAbility );
			}

			return returnAbilitiesList;
		}
		else return new List<IAbility>();
	}

	/// <summary>
	/// With restrict, only abilities whose entityTypeFilter equals filterType are copied; otherwise
	/// abilities with an empty filter also pass. For filterType "A", a filter of "" is kept only
	/// without restrict, and a filter of "B" is skipped either way.
	/// </summary>
	public List<IAbility> Clone( string filterType, bool restrict )
	{
    	if( abilities.Count > 0 )
		{
			List<IAbility> returnAbilitiesList = new List<IAbility>();

			for( int i = 0; i < _abilities.Count; ++i )
			{
        		AbilitySettingsSL cloneableSettings = _abilities[i].settings.CloneSettings();

        		if( restrict )
				{
        			if( filterType != cloneableSettings.entityTypeFilter )
        				continue;
				}
				else if ( !string.IsNullOrEmpty( cloneableSettings.entityTypeFilter ) &&
						filterType != cloneableSettings.entityTypeFilter
    			)
					continue;

        		IAbility newAbility = GameManager.Instance.AbilityPool
            		.GetFreeObject(
            			( ab ) => ab.GetType().Name == ( "Ability" + _abilities[i].settings.abilityType.ToString() ),
            			new object[] { cloneableSettings }
            		);

	            newAbility.settings = cloneableSettings;

	            newAbility.Deactivated = false;

            	returnAbilitiesList.Add( newAbility );
			}

			return returnAbilitiesList;
		}
		else return new List<IAbility>();
	}
	
	/// <summary>
	/// Returns null, not an empty list, when this component has no abilities.
	/// </summary>
	public List<IAbility> CloneExcludeType( AbilityTypes abilityType )
	{
		if( abilities.Count > 0 )
		{
			List<IAbility> returnAbilitiesList = new List<IAbility>();

			for( int i = 0; i < _abilities.Count; ++i )
			{
				if( _abilities[i].AbilityType != abilityType )
				{
					AbilitySettingsSL cloneableSettings = _abilities[i].settings.CloneSettings();

	        		IAbility newAbility = GameManager.Instance.AbilityPool
	            		.GetFreeObject(
	            			( ab ) => ab.GetType().Name == ( "Ability" + _abilities[i].settings.abilityType.ToString() ),
	            			new object[] { cloneableSettings }
	            		);

		            newAbility.settings = cloneableSettings;

		            newAbility.Deactivated = false;

	            	returnAbilitiesList.Add( newAbility );
				}
			}

			return returnAbilitiesList;
		}
		else return null;
	}

	/// <summary>
	/// When either list is empty, the method returns this component's live list itself rather than
	/// a copy, so changes to the result change the component.
	/// </summary>
	public List<IAbility> CloneExcludeAbilities( List<IAbility> excludeAbilities )
	{
		if( excludeAbilities.Count > 0 && abilities.Count > 0 )
		{
			List<IAbility> returnAbilitiesList = new List<IAbility>();

			List<AbilityTypes> excludeAbilityTypes = new List<AbilityTypes>();

			for( int i = 0; i < excludeAbilities.Count; ++i )
			{
				excludeAbilityTypes.Add(excludeAbilities[i].AbilityType);
			}

			for( int i = 0; i < _abilities.Count; ++i )
			{
				if( !excludeAbilityTypes.Contains( _abilities[i].AbilityType ) )
				{
					AbilitySettingsSL cloneableSettings = _abilities[i].settings.CloneSettings();
		
					IAbility newAbility = GameManager.Instance.AbilityPool
						.GetFreeObject(
							( ab ) => ab.GetType().Name == ( "Ability" + _abilities[i].settings.abilityType.ToString() ),
							new object[] { cloneableSettings }
						);
		
					newAbility.settings = cloneableSettings;
		
					newAbility.Deactivated = false;
		
					returnAbilitiesList.Add( newAbility );
				}
			}
		
			return returnAbilitiesList;
		}

		return abilities;
	}

	/// <summary>
	/// Abilities are reset and the list emptied without unhooking handlers or calling Release.
	/// </summary>
	public void Clear()
	{
		if( abilities.Count > 0 )
		{
			for( int i = 0; i < _abilities.Count; i++ )
				_abilities[i].Reset();

			if( null != _abilities )
	        	_abilities.Clear();
		}
	}

	/// <summary>
	/// Two components are equal when their counts match and each own ability's type is found among
	/// the other's replaceable abilities; repeats are not matched, so types [A, A] and [A, B]
	/// compare equal.
	/// </summary>
	public override bool Equals( object obj )
	{
		if( null == obj )
			return false;

		AbilityComponent abilityComponent = obj as AbilityComponent;

		if( null == abilityComponent )
			return false;

		if( abilities.Count != abilityComponent.abilities.Count )
			return false;

		for( int i = 0; i < _abilities.Count; ++i )
			if( null == abilityComponent.GetAbilityWithType( _abilities[i].AbilityType ) )
				return false;

		return true;
    }

    /// <summary>
    /// The ability hash codes are summed in a float and truncated back to an int.
    /// </summary>
    public override int GetHashCode()
    {
        float hashCode = 0f;

    	for( int i = 0; i < _abilities.Count; ++i )
    		hashCode += _abilities[i].GetHashCode();

        return (int) hashCode;
    }

	#endregion

	#region properties

	/// <summary>
	/// Assigned in onReset when the owner is an Affect; BlockAbilitiesByAbility reads its priority.
	/// </summary>
	[HideInInspector]
	public Affect parentAffect { get; protected set; }

    /// <summary>
    /// Falls back to 0 when no WavesManager instance exists.
    /// </summary>
    public float PlayTime { get { return WavesManager.Instance != null ? WavesManager.Instance.GlobalPlayTime : 0f; } }
    /// <summary>
    /// The setter swaps the list reference without hooking events or setting parentComponent on the
    /// new entries.
    /// </summary>
    public List<IAbility> abilities { get { return _abilities; } set { _abilities = value; } }

	#endregion

	#region operators

    /// <summary>
    /// The casts to object test for null without calling these operators again; two nulls are
    /// equal, one null is unequal, and otherwise Equals decides.
    /// </summary>
    public static bool operator !=( AbilityComponent operand1, AbilityComponent operand2 )
    {
		if( (object)operand1 == null )
			return (object)operand2 != null;

        return !operand1.Equals(operand2);
    }

    public static bool operator ==( AbilityComponent operand1, AbilityComponent operand2 )
    {
        if( (object)operand1 == null )
			return (object)operand2 == null;

        return operand1.Equals(operand2);
    }

    #endregion

	#region fields

	/// <summary>
	/// Cached from the owner in onReset.
	/// </summary>
	protected ModifierComponent					_modifierComponent;

	protected Modifier							_defaultModifier;

	protected List<IAbility> 					_abilities;

	#endregion
}

/// <summary>
/// Sorting a collection of these by their IComparable implementation orders them by percent
/// ascending; the explicit interface implementation casts its argument, so comparing with another
/// type throws.
/// </summary>
[System.Serializable]
public class RandomAnimationObject : System.IComparable
{
	public RandomAnimationObject()
	{
		
	}
	
	int System.IComparable.CompareTo( System.Object obj )
	{
		RandomAnimationObject other = (RandomAnimationObject)obj;
		
		if( this.percent > other.percent )
			return 1;
		
		if( this.percent < other.percent )
			return -1;
		
		return 0;
	}

	public string animName;
	public float percent;
}
