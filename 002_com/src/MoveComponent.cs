/*
 * Moves an entity each frame toward a cached target point, turns it smoothly toward that point,
 * can tilt a model transform, and raises onReachedFinish once it has no target left. Setting
 * TargetTransform caches the point through GetSwarmedTargetPoint. Update then runs in Play state,
 * or always when updateOnPauseState is set, but only while isAbleToMove is true:
 * CheckTargetTranformPosition clears the target once it is close enough, and then MoveToPoint
 * steps toward the point or OnReachedFinish fires. onReset rolls new random offsets and sets speed
 * to -1, which makes MoveToPoint read its speed from the ModifierComponent. The point is computed
 * only in the TargetTransform setter, so swarmIndex and the offsets must be set before the target
 * is assigned.
 */
using System;
using System.Collections;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;

public class MoveComponent : GameEntityComponent, IGameEntityComponent
{
    #region Constansts
    /// <summary>
    /// Speeds at or above this value double the rotation factor in MoveToPoint.
    /// </summary>
    public const float MAX_SPEED_BOUND = 140; 
    #endregion

    #region Exposed in inspector
    
	/// <summary>
	/// The check compares squared values, so the default 35 means a squared distance below 1225.
	/// </summary>
	public float distanceProximity = 35.0f;
	public bool calculateProximity = false;
	/// <summary>
	/// Multiplied by Time.deltaTime to get the per-frame Quaternion.Lerp factor, and capped at this
	/// value itself.
	/// </summary>
	public float rotationSmoothness;
    /// <summary>
    /// Added to the vector toward the target, both in the proximity check and in the look rotation.
    /// </summary>
    public Vector3 meshOffsetVector;
    /// <summary>
    /// Sideways spacing for each swarm rank, and also the upper bound of _randomOffset.
    /// </summary>
    public float swarmOffset = 25.0f;
    public bool deactivateOnReachedFinish = true;
    public float swarmForwardRange = 0.0f;
    /// <summary>
    /// When true and swarmIndex is 0, GetSwarmedTargetPoint returns the target position unchanged.
    /// </summary>
    public bool dontUseRandomOffset = false;
    #endregion

    #region Protected variables
    protected int _swarmIndex = 0;
    protected float _swarmForwardRandomOffset = 0;
    protected float _randomOffset = 0.0f;
    protected int _randomOffsetSign = 0;
    protected bool _hasReachedFinish = false;
    protected bool _hasReachedTarget = false;
    protected bool _isAbleToMove = false;
    
    protected Transform _targetTransform;
    protected Vector3 _targetVector3;
    protected Vector3 _directionVector;
    /// <summary>
    /// onReset treats a zero vector as unset, so an entity placed exactly at the origin is neither
    /// turned nor snapped there.
    /// </summary>
    protected Vector3 _currentPosition = Vector3.zero;
    /// <summary>
    /// A negative value means MoveToPoint takes its speed from the Speed field of the current
    /// modifier.
    /// </summary>
    protected float _moveSpeed;
	protected bool _immovable = false; 
	/// <summary>
	/// Percentage of the pitch angle applied to slopeTransform; 0 turns tilting off.
	/// </summary>
	public float slopePercent = 0f;
	public Transform slopeTransform;
	/// <summary>
	/// When false, Update sets slopeTransform back to zero rotation while the entity cannot move
	/// and its death animation is playing.
	/// </summary>
	public bool slopeOnDeath = false;

    #endregion

    #region Events & Delegates
    public event EventHandler onReachedFinish;
    #endregion

    #region Properties
    public bool isAbleToMove { get { return _isAbleToMove; } set { _isAbleToMove = value; } }
    /// <summary>
    /// The setter reads value.position, so assigning null fails, and the point is computed only
    /// once, so later moves of the transform are not followed.
    /// </summary>
    public Transform TargetTransform { get { return _targetTransform; }
        set
        {
            _targetTransform = value;
            _targetVector3 = GetSwarmedTargetPoint(_targetTransform.position);
        }
    }
    
    public bool Immovable { get { return _immovable; } set { _immovable = value; } }
    public bool hasReachedFinish { get { return _hasReachedFinish; } set { _hasReachedFinish = value; } }
    public Vector3 currentPosition { get { return _currentPosition; } set { _currentPosition = value; } }

    public float moveSpeed { get { return _moveSpeed; } set { _moveSpeed = value; } }
    /// <summary>
    /// Setting a positive index moves the owner right away, provided Owner.info.model is set.
    /// Example with swarmOffset 25: d = ceil(index/2). Index 1 gives d=1 with a negative delta, and
    /// MoveTowards with a negative delta moves away from the target, so the entity goes 25 to the
    /// left. Index 2 gives d=1 and 25 to the right. Index 3 gives d=2 and 50 to the left.
    /// </summary>
    public int swarmIndex
    {
        set 
        {
            _swarmIndex = value;
            if (_swarmIndex > 0)
            {

                if (null != Owner.info.model)
                {
                    int d = (int)Math.Ceiling(_swarmIndex * 0.5f);

                    Owner.info.transform.position =
                        Vector3.MoveTowards(Owner.info.transform.position,
                                    Owner.info.transform.position + Vector3.right * swarmOffset * d,
                                    swarmOffset * (_swarmIndex % 2 == 0 ? 1 : -1) * d);

                    // This replaces the value rolled in onReset. An offset above half the range
                    // moves the entity forward and one at or below half moves it backward.
                    _swarmForwardRandomOffset = UnityEngine.Random.Range(0.0f, swarmForwardRange);
                    Owner.info.transform.position =
                        Vector3.MoveTowards(Owner.info.transform.position,
                                    Owner.info.transform.position + Vector3.forward * _swarmForwardRandomOffset,
                                    _swarmForwardRandomOffset * (_swarmForwardRandomOffset > swarmForwardRange * 0.5f ? 1 : -1));
                }
            }
        }
        get { return _swarmIndex; } 
    }

    public Vector3 targetVector3 { get { return _targetVector3; } }
    #endregion

    #region UnityEngine methods
    public override void Awake()
    {
        base.Awake();
        _hasReachedFinish = false;
        _hasReachedTarget = false;
    }

    /// <summary>
    /// Rolls new offsets: _randomOffset in [0, swarmOffset] and the forward offset in [0, half of
    /// swarmForwardRange].
    /// </summary>
    protected override void onReset()
    {
        base.onReset();
        _randomOffset = UnityEngine.Random.Range(0.0f, swarmOffset);

        _swarmForwardRandomOffset = UnityEngine.Random.Range(0.0f, swarmForwardRange * 0.5f);
        _randomOffsetSign = UnityEngine.Random.Range(0.0f, 1.0F) > 0.5f ? 1 : -1;

        if (_currentPosition != Vector3.zero)
        {
            if (null != _targetTransform)
            {
                // Faces the cached point only when there is a target and a stored position.
                Owner.info.transform.LookAt(targetVector3);
            }
        }

        if (_currentPosition != Vector3.zero)
        {
            if (Immovable)
            {
                // Immovable entities are put back at their stored position on each reset.
                Owner.info.transform.position = _currentPosition;
            }
        }
		
		//init slopeTransform
		if ((slopePercent!=0) &&(null==slopeTransform))
			if (Owner!=null)
			slopeTransform=Owner.info.model;
		
        _hasReachedFinish = false;
        _hasReachedTarget = false;

        // The negative value makes MoveToPoint use the modifier speed until moveSpeed is assigned.
        _moveSpeed = -1.0f;
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Does nothing when the owner's GameObject is inactive; otherwise sets isAbleToMove to start
    /// once delay seconds have passed.
    /// </summary>
    public virtual void StartStopWithDelay(bool start, float delay)
    {
        if (Owner.info.gameObject.active)
            StartCoroutine(DelayCoroutine(start, delay));
    }

    public IEnumerator DelayCoroutine(bool start, float delay)
    {
        yield return new WaitForSeconds(delay);
        isAbleToMove = start;
    }


    public override void Update()
    {
		base.Update ();
		
        if (GameManager.Instance.currentGameState == GameStates.Play || updateOnPauseState )
        {
            if (_isAbleToMove)
            {
                // This can clear _targetTransform, in which case the else branch below fires
                // OnReachedFinish in the same frame.
                CheckTargetTranformPosition();
                if (_targetTransform != null)
                {
                    MoveToPoint(targetVector3);
                }
                else
                {
                    if (!hasReachedFinish)
                    {
                        OnReachedFinish();
                    }
                }
            }
			else if(slopePercent!=0 && !slopeOnDeath && null!=slopeTransform)
			{
				var animComp = Owner.LookupComponentByType<AnimatorComponent>();
				if(null != animComp && animComp.isPlaying && animComp.currentPlaying != null && animComp.currentPlaying.playingAnimationName != null 
					&& animComp.currentPlaying.playingAnimationName == AnimationNames.Death)
				{
					slopeTransform.localEulerAngles = Vector3.zero;
				}
			}
        }
    }
    #endregion

    #region Private & Protected methods

    protected virtual void CheckTargetTranformPosition()
    {
        if (_targetTransform != null && Owner != null)
        {
            // Example with distanceProximity 35: an offset of (30,0,20) gives 900+400=1300, which
            // is not below 1225, so the target is not yet reached.
            Vector3 vecToTarget = targetVector3 - Owner.info.transform.position;
            vecToTarget += meshOffsetVector; // Корректировка позиции объекта относительно его модели 

            float dist = vecToTarget.sqrMagnitude;

            if (dist < distanceProximity * distanceProximity && !_hasReachedTarget)
            {
                OnReachedTarget();
            }
        }
    }

    /// <summary>
    /// Clearing the target is what makes the next Update call OnReachedFinish.
    /// </summary>
    protected virtual void OnReachedTarget()
    {
        _hasReachedTarget = true;
        _targetTransform = null;
    }

    protected virtual void OnReachedFinish()
    {
        // The flag stops the event from firing again until hasReachedFinish is reset.
        _hasReachedFinish = true;
        _targetTransform = null;

        if (onReachedFinish != null)
        {
            onReachedFinish(this, System.EventArgs.Empty);
        }
    }
	
    protected virtual void MoveToPoint(Vector3 pTargetPoint)
    {
        float moveSpeed = 0.0f;
        // If no modifier has a Speed field, moveSpeed stays 0 and the entity only turns.
        if (_moveSpeed < 0.0f)
        {
            ModifierComponent modComp = Owner.LookupComponentByType<ModifierComponent>();
            if (null != modComp
                && null != modComp.currentModifier
                && modComp.currentModifier.HasModifierField(ModifierFieldTypes.Speed))
            {
                moveSpeed = modComp.currentModifier.GetFieldByType(ModifierFieldTypes.Speed)
                                .modValue;
            }
        }
        else
        {
            moveSpeed = _moveSpeed;
        }

        Quaternion targetQ = Quaternion.LookRotation(pTargetPoint - Owner.info.transform.position + meshOffsetVector);

        if (moveSpeed >= MAX_SPEED_BOUND)
        {
            // Example: rotationSmoothness 5 and deltaTime 0.02 give a factor of 0.1, or 0.2 at
            // high speed; the cap matters only when deltaTime exceeds 1.
            float rotSmoothCalc = Mathf.Min(rotationSmoothness * 2 * Time.deltaTime, rotationSmoothness * 2);
            Owner.info.transform.rotation = Quaternion.Lerp(Owner.info.transform.rotation, targetQ, rotSmoothCalc);
        }
        else
        {
            float rotSmoothCalc = Mathf.Min(rotationSmoothness * Time.deltaTime, rotationSmoothness);
            Owner.info.transform.rotation = Quaternion.Lerp(Owner.info.transform.rotation, targetQ, rotSmoothCalc);
        }
		
		if((null!=slopeTransform) &&(slopePercent!=0))
		{
			// Takes the pitch between the entity's forward and world forward, folds it into the
			// range 0 to 180, and uses the sign of rot.x. It then scales the result by
			// slopePercent/100, so a pitch of 10 degrees at 50 percent gives a tilt of 5 degrees.
			var rot=Quaternion.FromToRotation(Owner.info.transform.forward, Vector3.forward);
			var xAng=rot.eulerAngles.x>180 ? 360-rot.eulerAngles.x : rot.eulerAngles.x;
			var sign= rot.x > 0 ?  1 : -1;
			slopeTransform.localEulerAngles = new Vector3(sign* xAng * slopePercent * 0.01f, 0, 0);
		}
		
        // Moves along info.transform.forward in world space by moveSpeed units per second.
        Owner.info.transform.Translate(info.transform.forward * moveSpeed * Time.deltaTime, Space.World);

    }

    #endregion

    #region Methods
    /// <summary>
    /// With a positive swarm index, the point gets the same sideways and forward shifts that the
    /// swarmIndex setter applies to the entity. Otherwise it gets random offsets, but only when a
    /// target is set and random offsets are allowed. If neither case applies, the point is returned
    /// unchanged.
    /// </summary>
    public Vector3 GetSwarmedTargetPoint(Vector3 pointToSwarm)
    {
        if (swarmIndex > 0)
        {
            int d = (int)Math.Ceiling(_swarmIndex * 0.5f);
            
            Vector3 swarmedPoint 
                = Vector3.MoveTowards(pointToSwarm,
                                        pointToSwarm + Vector3.right * swarmOffset * d,
                                        swarmOffset * (_swarmIndex % 2 == 0 ? 1 : -1) * d);
            swarmedPoint 
            = Vector3.MoveTowards(swarmedPoint,
                                    swarmedPoint + Vector3.forward * _swarmForwardRandomOffset, 
                                    _swarmForwardRandomOffset * (_swarmForwardRandomOffset > swarmForwardRange * 0.5f ? 1 : -1));

            return swarmedPoint;
        }
        else if (null != _targetTransform && !dontUseRandomOffset)
        {
            
            // The TargetTransform setter assigns _targetTransform before calling this method, so
            // this branch can apply when the property is set.
            Vector3 swarmedPoint 
                = Vector3.MoveTowards(pointToSwarm,
                                        pointToSwarm + Vector3.forward * _randomOffset * _randomOffsetSign,
                                        _randomOffset * _randomOffsetSign);
            swarmedPoint 
                = Vector3.MoveTowards(swarmedPoint,
                                        swarmedPoint + Vector3.right * _swarmForwardRandomOffset * _randomOffsetSign,
                                        _swarmForwardRandomOffset * _randomOffsetSign);

            return swarmedPoint;
        }

        return pointToSwarm;
    }
    #endregion
}
