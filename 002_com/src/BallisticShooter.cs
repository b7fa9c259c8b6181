/*
 * Turns an interceptor tower into a lobbing shooter whose bullets fly along a quadratic curve
 * raised above the midpoint between the tower and its target. Shoot and InitializeBullet both
 * compute that raised midpoint and store it as the aim point. TranslateBullet rebuilds the curve
 * every time it moves a bullet and reports when the bullet has arrived. Update drives each frame:
 * it picks a target, turns toward it and fires once the accumulated delay reaches the fire
 * interval, which the FireRate modifier resets after every successful shot.
 */
using com.fenbenix.td.utils;
using com.fenbenix.td.core;
using UnityEngine;
using System.Collections.Generic;
using System;

public class BallisticShooter : InterceptorShooter
{
    /// <summary>
    /// Curve built by the latest TranslateBullet call; it is read only by OnDrawGizmos.
    /// </summary>
    protected QuadBez _bezier;
    /// <summary>
    /// Shoot and InitializeBullet set this to a purely vertical offset with x and z at zero.
    /// </summary>
    protected Vector3 _curveControlPoint;
    protected Vector3 _centerControlPoint;
    /// <summary>
    /// Start point of every curve; set on Activate and refreshed to the tower position on each
    /// Shoot.
    /// </summary>
    protected Vector3 _shootPosition;

	/// <summary>
	/// Added on top of the tower's absolute height. With the tower at (0, 5, 0) the offset is (0,
	/// 205, 0); with the target at (10, 0, 0) the raised midpoint becomes (5, 207.5, 0).
	/// </summary>
	public float curveHeight = 200.0f;
	public Vector3 curveControlPoint { get { return _curveControlPoint; } set { _curveControlPoint = value; } }
    public Vector3 centerControlPoint { get { return _centerControlPoint; } set { _centerControlPoint = value; } }

	public override void Activate()
	{
		base.Activate();

		_shootPosition = info.transform.position;
	}

    public override bool Shoot(BaseEnemyEntity target)
    {
        curveControlPoint = new Vector3(0.0f, Mathf.Abs(_shootPosition.y) + curveHeight, 0.0f);

        Vector3 centerControlPoint = (info.transform.position + target.info.transform.position) * 0.5f;
        centerControlPoint += _curveControlPoint;
        _centerControlPoint = centerControlPoint;

        _shootPosition = info.transform.position;
        
   
		_lastTargetPoint = this._centerControlPoint;
		return base.Shoot(target);
	}

	protected override bool TranslateBullet(OneHitBulletEntity bullet, Vector3 targetPosition, float magnitudeToTarget)
	{
		Vector3 controlPoint = (_shootPosition + targetPosition) * 0.5f;
		controlPoint += _curveControlPoint;

		_bezier = new QuadBez(_shootPosition, targetPosition, controlPoint);
		// The curve parameter grows with bullet age. Speed 2 and age 0.25 at time scale 1 give
		// 0.5, halfway along the curve; at age 0.5 it reaches 1 and the bullet counts as arrived.
		float timeToReachTheTarget = bullet.aliveTime* bullet.bulletSpeed  * Time.timeScale;
		if (timeToReachTheTarget < 1.0f)
		{
			// The bullet faces the new point before moving there, so it points along its direction
			// of travel.
			bullet.info.transform.LookAt(_bezier.Interp(timeToReachTheTarget));
			bullet.info.transform.position = _bezier.Interp(timeToReachTheTarget);
		}
		// True tells the caller the bullet has reached the target; from then on it is no longer
		// moved here.
		return timeToReachTheTarget >= 1.0f;
	}

    protected override float CalculateBulletReachTargetTime(Transform targetBulletTransform)
	{
		float result = 0.0f;
		// Borrows a pooled bullet of this type only to read its speed after this tower's modifier
		// is applied, then releases it. The result, 1 / speed, is the age at which
		// TranslateBullet's parameter hits 1 at time scale 1. With no free bullet the result is 0.
		BaseBulletEntity freeBullet = BulletsPool.GetFreeObject(
			(ab) => ab.bulletType == bulletType, bulletType);

		if (null != freeBullet)
		{
			if (null != freeBullet.modifierComponent && null != modifierComponent && null != modifierComponent.currentModifier)
			{
				freeBullet.modifierComponent.ApplyModifier(modifierComponent.currentModifier, true);
			}
			result = 1.0f / freeBullet.bulletSpeed;
			BulletsPool.ReleaseObject(freeBullet);
		}
        return result;
    }

	public override void Update()
	{
		if (!isActive) { return; }
		CheckForDeadAffects();
		if (GameManager.Instance.currentGameState != GameStates.Play) { return; }

		if (_enemiesToShoot.Count == 0)
		{
			// With no enemies the delay keeps building up to the interval, so the first enemy to
			// arrive can be fired at immediately.
			if (_shootingDelay < _nextFireTime)
			{
				_shootingDelay += Time.deltaTime;
			}
			return;
		}

		
		// Retargets when there is no target, on every frame for ability-driven shooters with
		// enemies queued, or when the queue head is shootable, differs from the current target and
		// has a different attack priority.
		if (null == _currentEnemyToShoot ||
			(entitySL.shootType == ShootTypes.ByAbility && _enemiesToShoot.Count > 0) ||
			(
			AbleShootToEnemyType(_enemiesToShoot[0])
			&& _enemiesToShoot[0] != _currentEnemyToShoot
			&& _enemiesToShoot[0].attackPriority != _currentEnemyToShoot.attackPriority
			)
		)
		{
			GetTarget(null, null);
		}

		#region ROTATION
		if (null != _currentEnemyToShoot)
		{
			if (_currentEnemyToShoot.isAlive && _currentEnemyToShoot.isActive)
			{
				// Aims at the enemy's position offset by its centerPoint.
				Vector3 dirToTarget = 
					_currentEnemyToShoot.info.transform.position  +
					_currentEnemyToShoot.centerPoint - info.transform.position;

				Quaternion rot = Quaternion.LookRotation(dirToTarget);

				info.transform.rotation = rot;

			}
			else
			{
				// Setting the target through the property notifies the old target and clears the
				// last target point.
				currentEnemyToShoot = null;
			}
		}
		

		#endregion

		_shootingDelay += Time.deltaTime;
		if (_shootingDelay >= _nextFireTime && null != _currentEnemyToShoot && parentTower.IsReadyToShoot)
		{
			if (_isOnLOS)
			{
				if (Shoot(_currentEnemyToShoot))
				{
					if (this._geEntitySL.sfx != null) {
						foreach (GameEntitySFXSL sfx in this._geEntitySL.sfx) {
							if (sfx.eventName.Equals ("attack")) {
								sfx.relativeVolume = 0.6f;
								AudioManager.Instance.PlayEvent (sfx, this.gameObject.transform);
								break;
							}
						}					
					}

					if (null != modifierComponent && null != modifierComponent.currentModifier && modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRate)
						&& modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue != 0.0f)
					{
						// FireRate is in shots per second: a value of 4 gives an interval of 0.25
						// seconds.
						_nextFireTime = 1.0f / _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue;

					}
					_shootingDelay = 0;

					if (entitySL.shootType == ShootTypes.ByAbility)
					{
						// Ability shooters drop their target after each shot, so the next frame
						// retargets.
						currentEnemyToShoot = null;
					}
				}
				else
				{
					// A refused shot drops the target and zeroes the interval, so the next target
					// can be fired at without waiting; lost line of sight below does the same.
					currentEnemyToShoot = null;
					_nextFireTime = 0.0f;

				}
			}
			else
			{
				currentEnemyToShoot = null;
				_nextFireTime = 0.0f;
			}
		}
    }

	protected override BaseBulletEntity InitializeBullet(List<GameEntity> targets)
	{
		BaseBulletEntity bc = base.InitializeBullet(targets);

		if (null != _currentEnemyToShoot)
		{
			// Same raised midpoint as in Shoot, but taken from the current positions and stored as
			// both the current and the last target point.
			curveControlPoint = new Vector3(0.0f, Mathf.Abs(info.transform.position.y) + curveHeight, 0.0f);

			Vector3 centerControlPoint = (info.transform.position + currentEnemyToShoot.info.transform.position) * 0.5f;
			centerControlPoint += _curveControlPoint;
			_centerControlPoint = centerControlPoint;


			_currentTargetPoint = this._centerControlPoint;
			LastTargetPoint = this._currentTargetPoint;
		}

		return bc;
	}

	public override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        if (_bezier != null)
        {
            _bezier.GizmoDraw();
        }
    }

    public override BaseEnemyEntity	currentEnemyToShoot
    {
        get { return _currentEnemyToShoot; }
        set
        {
            // The old target is told it lost focus only when a different value replaces a non-null
            // target; the last target point is zeroed on every set.
            if (value != _currentEnemyToShoot && null != _currentEnemyToShoot)
            {
                _currentEnemyToShoot.OnLoseFocusBy(this);
            }
            _currentEnemyToShoot = value;
            _lastTargetPoint = Vector3.zero;
        }
    }

}
