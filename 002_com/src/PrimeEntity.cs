/*
 * A collectible that sits on a field tile, can be picked up by an enemy able to capture primes,
 * and walks back toward the map's prime tile when its carrier dies or is deactivated away from it.
 * SpawnAtTile parents it to a tile at a random local offset with movement off. CaptureByOwner
 * reparents it to the enemy and hooks ReleaseFromOwner to the enemy's onDie and onDeactivated.
 * ReleaseFromOwner then either builds a path back, treats the prime as finished, or deactivates it
 * if the carrier had reached its own finish. On reaching the finish, the prime applies its current
 * modifier to its parent tile.
 */
using System;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.utils;
using com.fenbenix.td.map;

public class PrimeEntity : GameEntity
{	
	public Vector3 offsetVector;
	private GameEntity _owner;	

	private FieldTileEntity _parentTile;
	private MoveByPathComponent _moveComponent;

	/// <summary>
	/// True only while an owner is set, movement is off and the transform has a parent; a prime
	/// lying on its tile has a parent but no owner, so it is not owned.
	/// </summary>
	public bool IsOwned
	{
		get
		{
			return _owner != null && !_moveComponent.isAbleToMove && null != info.transform.parent;
		}
	}

	public MoveByPathComponent moveComponent
	{
		get
		{
			return _moveComponent;
		}
	}

	#region GameEntity implementation
	
	public override void Awake ()
	{
		base.Awake ();
		// WarmUp uses this name to look up the prime's settings among the Primes resources.
		_entityType = "primeEntity";
		if (null == _moveComponent)
		{
			_moveComponent = LookupComponentByType<MoveByPathComponent>();			
		}
	}

	public override void WarmUp()
	{
		base.WarmUp();
		
		GameEntitiesSL primes = ResourceManager.Instance.Primes;
		// If no entry matches, all modifier setup is skipped and only the movement and collider
		// steps below run.
		_geEntitySL = primes.GetEntityWithName(entityType);
		if ( _geEntitySL != null )
		{		
			if (null != _modifierComponent && _geEntitySL != null && _geEntitySL.setting != null)
			{
				// The base setting modifier is applied first and the talent modifiers after it,
				// and SaveToDefault then records the combined state.
				modifierComponent.ApplyModifier( new Modifier(_geEntitySL.setting.modifier.CloneFields()), true);
				modifierComponent.currentModifier.parentComponent = modifierComponent;
			}	
			
			ModifierSL curModSl = new ModifierSL();
			// Each talent modifier is applied only when GetTalentModifierSL returns one for that
			// talent.
			curModSl = BaseTalent.Instance.GetTalentModifierSL(TalentsNameTypes.IncreasePrimeSpeed,0);
			if(curModSl != null)
			{
				modifierComponent.ApplyModifier(new Modifier(curModSl.CloneFields()), false);
			}			
			curModSl = BaseTalent.Instance.GetTalentModifierSL(TalentsNameTypes.IncreaseNextWaveBonusAndPrimeSpeed,0);
			if(curModSl != null)
			{
				modifierComponent.ApplyModifier(new Modifier(curModSl.CloneFields()), false);
			}
			modifierComponent.currentModifier.SaveToDefault();

		}
		
		if (null != _moveComponent)
		{
			// The move component is told not to deactivate at the finish; OnReachedFinishHandler
			// stops movement there instead.
			_moveComponent.deactivateOnReachedFinish = false;
			_moveComponent.onReachedFinish += OnReachedFinishHandler;
		}
		
		if (null != info.collider)
		{
			// The collider starts disabled; ReleaseFromOwner is where it is turned back on.
			info.collider.enabled = false;
		}
	}
	
	#endregion
			
	
	public virtual void SpawnAtTile(FieldTileEntity parentTile)
	{
		if (null != info.collider)
		{
			info.collider.enabled = false;
		}
		
		_parentTile = parentTile;
		info.transform.parent = parentTile.info.transform;
		// Example: offsetVector (2, 1, 3) gives x in [-2, 2], y in [0, 1] and z in [-3, 3]
		// relative to the tile, so the prime never sits below the tile.
		info.transform.localPosition = new Vector3(UnityEngine.Random.Range(-offsetVector.x, offsetVector.x), 
		                                         UnityEngine.Random.Range(0, offsetVector.y),
		                                         UnityEngine.Random.Range(-offsetVector.z, offsetVector.z));
		
		if (null != _moveComponent)
		{
			_moveComponent.currentPosition = parentTile.info.transform.position;
			_moveComponent.isAbleToMove = false;
		}
		// Clearing the owner leaves a respawned prime free to be captured again.
		_owner = null;
    }
    	
	public bool CaptureByOwner (GameEntity ownerEntity)
	{
		if (null == ownerEntity)
		{
			return false;
		}
        BaseEnemyEntity enemy = ownerEntity as BaseEnemyEntity;
        if (!enemy.isAlive || !enemy.isActive)
        {
		    return false;
        }
		if (!enemy.isAbleToCapturePrime)
		{
			return false;
		}
		
		if (null != info.collider)
		{
			info.collider.enabled = false;
		}
		_owner = ownerEntity;
        // The prime attaches to the enemy's prime container when there is one, otherwise to the
        // enemy's root transform.
        info.transform.parent = enemy.primeContainer != null ? enemy.primeContainer : enemy.info.transform;
        // When CapturedPrimeCount is above 1, the prime gets a random local offset of up to 10
        // units per axis; otherwise it sits at its parent's origin.
        if (enemy.CapturedPrimeCount > 1)
        {
            info.transform.localPosition = new Vector3(UnityEngine.Random.Range(-10f, 10f), UnityEngine.Random.Range(-10f, 10f), UnityEngine.Random.Range(-10f, 10f));
        }
        else
        {
            info.transform.localPosition = Vector3.zero;
        }
        // Stops the move component's coroutines so a pending move does not run while the prime is
        // carried.
        _moveComponent.StopAllCoroutines();
		_moveComponent.isAbleToMove = false;
		
		// Both events route to ReleaseFromOwner, which unsubscribes them again.
		enemy.onDie += ReleaseFromOwner;
		enemy.onDeactivated += ReleaseFromOwner;

		enemy.isCarryingPrime = true;
        return true;
	}
	
	public void ReleaseFromOwner (object sender, EventArgs e)
	{		
		// A call with no owner only logs a warning and returns.
		if (null == _owner)
		{
			Logger.LogWarning("Releasing Prime with no owner assigned. WTF!!!");
			return;
		}
		
		// Detaching happens in every state; during Reset the unsubscribe and return steps are
		// skipped and only the owner is cleared.
		info.transform.parent = null;
        if (_owner is BaseEnemyEntity &&
            GameManager.Instance.currentGameState != GameStates.Reset)
        {
            BaseEnemyEntity enemy = _owner as BaseEnemyEntity;
            enemy.onDie -= ReleaseFromOwner;
            enemy.onDeactivated -= ReleaseFromOwner;
            MoveByPathComponent ownerMoveComponent = _owner.LookupComponentByType<MoveByPathComponent>();
            // If the carrier had reached its own finish, the prime is stopped and deactivated
            // instead of walking back.
            if (!ownerMoveComponent.hasReachedFinish)
            {
                if (null != ownerMoveComponent
                    && ownerMoveComponent.CurrentNode != null)
                {
                    // Check if enemy died on prime tile
                    if (ownerMoveComponent.CurrentNode.Value != _parentTile)
                    {
                        // No? Then return it back
                        _moveComponent.currentPosition = _moveComponent.transform.position;
                        // The new path is a single leg from the tile the carrier stood on to the
                        // map's prime tile, and movement starts after a one second delay.
                        _moveComponent.InitPath(
                            new PathSL[] { new PathSL(ownerMoveComponent.CurrentNode.Value.name, MapManager.Instance.map.primeTile.name) },
                            0,
                            null
                        );
                        _moveComponent.Reset();
                        _moveComponent.StartStopWithDelay(true, 1.0f);
                        Vector3 newPosition = (info.transform.position);
                        // Only the height is snapped: y comes from the current path node plus the
                        // mesh offset, while x and z stay where the carrier dropped it.
                        newPosition.y = (_moveComponent.CurrentNode.Value.info.transform.position + _moveComponent.meshOffsetVector).y;

                        info.transform.position = newPosition;
                        info.transform.rotation = Quaternion.identity;
                    }
                    else
                    {
                        // Yes? Then set it as reached finish
                        OnReachedFinishHandler(_moveComponent, EventArgs.Empty);
                    }
                }
                // The collider is enabled after either branch, so triggers can capture the prime
                // again.
                if (null != info.collider)
                {
                    info.collider.enabled = true;
                }
            }
            else
            {
                _moveComponent.isAbleToMove = false;
                Deactivate();
            }
        }
		_owner = null;		
	}
		
	protected virtual void onModifierApplied(Modifier modifierToApply)
	{
		// Only a modifier carrying a Speed field changes movement, and the speed is read from the
		// current modifier, so the combined value is used rather than the one just applied.
		if (modifierToApply.HasModifierField(ModifierFieldTypes.Speed))
		{
			float llSpeed = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
			// The second test uses Unity's object truth check, which is false for a destroyed
			// component.
			if (null != _moveComponent && _moveComponent)
			{
				_moveComponent.moveSpeed = llSpeed;
			}
		}
	}	
	
	protected void OnReachedFinishHandler (object sender, EventArgs e)
	{
		_moveComponent.isAbleToMove = false;
		// _parentTile is set only in SpawnAtTile, so the prime must have been spawned on a tile
		// before it can finish.
		_parentTile.modifierComponent.ApplyModifier( modifierComponent.currentModifier, false );
	}
	
	public override void OnTriggerEnter (Collider collider)
	{
		base.OnTriggerEnter (collider);
		
		// A prime with any parent, whether its spawn tile or a carrier, ignores triggers, so only
		// a prime walking free can be picked up.
		if (IsOwned || info.transform.parent != null )
		{
			return;	
		}
		
		if (null != _owner)
		{
			Logger.LogWarning("Prime " + this + " is colliding someone, but it's captured already by " + _owner);
			return;
		}
		
		if (null != collider.transform)
		{
			// GetComponent yields null for colliders without an enemy, and the next check skips
			// those.
			BaseEnemyEntity enemy = (BaseEnemyEntity)collider.transform.gameObject.GetComponent<BaseEnemyEntity>();
			if (null != enemy && enemy.isAbleToCapturePrime)
			{
				CaptureByOwner (enemy);
			}
		}				
    }
}
