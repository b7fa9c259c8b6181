/*
 * Aims bullets at a predicted point on the enemy's path rather than at the enemy, then flies them
 * there by interpolation. InitializeBullet asks GetInterceptionPoint for the first target. If that
 * yields Vector3.zero, the target is pushed to the end and the enemy list is searched for one that
 * can be reached. GetInterceptionPoint walks the enemy's upcoming path nodes through
 * _tilesInRange, which BulletShooter fills on trigger entry with times from
 * CalculateBulletReachTargetTime, and picks the first tile the enemy reaches later than the bullet
 * could. ShootAlgorithm then moves the bullet with MoveToObject and TranslateBullet until it is
 * close, overshoots or completes its lerp. Vector3.zero stands for "no point" throughout.
 */
using System.Collections.Generic;
using com.fenbenix.td.ai;
using com.fenbenix.td.core;
using com.fenbenix.td.firing;
using com.fenbenix.td.map;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;
using UnityEngine;
using Modifier = com.fenbenix.td.affecting.modifiers.Modifier;

public class InterceptorShooter : BulletShooter
{
	#region Variables

	#region Serialized Variables

	public bool drawInterceptionLine;

	#endregion

	#region Protected and Private Variables

	protected float _startMagnitudeToTarget;
	/// <summary>
	/// Last computed interception point, also drawn as a gizmo.
	/// </summary>
	protected Vector3 _interceptionPoint = Vector3.zero;

	#endregion

	#region  Properties

	/// <summary>
	/// When set, no prediction is made: aiming uses the enemy's current position plus mesh offset,
	/// and MoveToObject chases the live target position.
	/// </summary>
	public bool noAdvance;

	#endregion


	#endregion

	#region Public and Override Methods

	protected override BaseBulletEntity InitializeBullet(List<GameEntity> targets)
	{
		BaseBulletEntity bullet = null;

		if (_modifierComponent != null && _modifierComponent.currentModifier != null && targets.Count > 0)
		{
			Vector3 targetPosition = Vector3.zero;
			targetPosition = GetInterceptionPoint(targets[0] as BaseEnemyEntity);
			bool heroRotationIsComplete = true;

			// Zero means the first target cannot be intercepted from here.
			if (targetPosition == Vector3.zero)
			{
				PushToEnd(targets[0] as BaseEnemyEntity);

				// find next target with possible target position.
				for (int i = 0; i < _enemiesToShoot.Count; i++)
				{
					targetPosition = GetInterceptionPoint(_enemiesToShoot[i]);
					if (Vector3.zero != targetPosition)
					{
						targets[0] = _enemiesToShoot[i];
						currentEnemyToShoot = _enemiesToShoot[i];
						// The facing check applies only when a replacement target was picked;
						// otherwise it stays true.
						heroRotationIsComplete = parentTower.IsLookingAtTarget();
						break;
					}
				}
			}

			_currentTargetPoint = targetPosition;
			_lastTargetPoint = _currentTargetPoint;

			// No bullet is drawn, and null is returned, when no reachable target exists or the
			// tower is not yet facing the replacement.
			if (targetPosition != Vector3.zero && heroRotationIsComplete)
			{
				bullet = BulletsPool.GetFreeObject(ab => ab.bulletType == bulletType, bulletType);
				if (bullet != null)
				{
					bullet.spawnPosition = info.transform.position;
					bullet.parentShooter = this; 
					bullet.InitializeWithTargetAndModifier(new List<GameEntity>(targets), modifierComponent.currentModifier,
					                                       abilityComponent.Clone(entityType, false), ShootAlgorithm, targetPosition);

					Vector3 moveVector = bullet.currentTarget.info.transform.position - bullet.info.transform.position;
					// Squared start distance, kept for comparison with later squared distances.
					_startMagnitudeToTarget = moveVector.sqrMagnitude;
					bullet.info.transform.LookAt(bullet.targetPoint);
				}
				else
				{
					Logger.LogWarning("There is not enough bullets in the pool. Increase pool size or decrease fire rate.");
				}
			}
			else
			{
				return null;
			}
		}
		return bullet;
	}

	public override void ShootAlgorithm(IShootable bullet)
	{
		if (GameManager.Instance.currentGameState != GameStates.Pause)
		{
			// While paused the bullet does not move, so its flight freezes.
			MoveToObject((OneHitBulletEntity) bullet);
		}
	}

	protected virtual Vector3 GetInterceptionPoint(BaseEnemyEntity target)
	{
		// Defaults to 1 when the enemy has no Speed field.
		float targetSpeed = 1f;
		Vector3 bonusBulletOffset = Vector3.zero;
		if (null != target)
		{
			if (null != target.modifierComponent && null != target.modifierComponent.currentModifier &&
				target.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Speed))
			{
				targetSpeed = target.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
			}
			if (null != target.moveComponent)
			{
				bonusBulletOffset = target.moveComponent.meshOffsetVector;
				if (noAdvance)
				{
					_interceptionPoint = target.info.transform.position + bonusBulletOffset;
					return _interceptionPoint;
				}
				if (target.moveComponent is MoveByPathComponent)
				{
					MoveByPathComponent moveByPathComponent = target.moveComponent as MoveByPathComponent;
					// A stopped enemy is aimed at its current path node, and an immovable one at
					// its current position, both plus mesh offset.
					if (targetSpeed == 0 || moveByPathComponent.Immovable)
					{
						if (!moveByPathComponent.Immovable)
						{
							_interceptionPoint = moveByPathComponent.CurrentNode.Value.info.transform.position;
						}
						else
						{
							_interceptionPoint = moveByPathComponent.currentPosition;
						}
						return _interceptionPoint + bonusBulletOffset;
					}
					int iterationIndex = 0;
					// Index 0 is the nearest node ahead on the path, and each further index is one
					// node further along.
					Node<MapWaypointEntity> closestTileInRange = ((MoveByPathComponent) target.moveComponent).GetTargetNode(iterationIndex);

					// If the nearest node is missing or is a Prime tile, no tiles are known, or
					// the enemy does not move by path, the code falls through to the fallback.
					// That fallback leads the enemy by speed × timeScale × 2 along its forward
					// axis.
					if (closestTileInRange != null && closestTileInRange.Value.tileType != TileTypes.Prime &&
					    _tilesInRange != null)
					{
						MapWaypointEntity targetTile = null;

						// The walk stops at the first node outside the tower's range; if none
						// qualified, zero is returned.
						while (closestTileInRange != null && _tilesInRange.ContainsKey(closestTileInRange.Value))
						{
							if (closestTileInRange != null && closestTileInRange.Value.tileType != TileTypes.Prime)
							{
								float bulletToTargetTime;

								if (_tilesInRange.TryGetValue(closestTileInRange.Value, out bulletToTargetTime))
								{
									// Example: tile width 2, index 3, distanceProximity 0.5 and
									// speed 2 give (2×3+0.5)/2 = 3.25. Both sides add
									// realtimeSinceStartup, so in effect this compares 3.25
									// against the bullet's time.
									float enemyToTargetTime = Time.realtimeSinceStartup +
										(closestTileInRange.Value.info.bounds.size.x * iterationIndex +
										 target.moveComponent.distanceProximity)/((targetSpeed > 0) ? targetSpeed : 1);

									if (enemyToTargetTime > Time.realtimeSinceStartup + bulletToTargetTime)
									{
										targetTile = closestTileInRange.Value;
										break;
									}
								}
								else
								{
									targetTile = null;
									break;
								}
							}
							closestTileInRange = ((MoveByPathComponent) target.moveComponent).GetTargetNode(++iterationIndex);
						}

						if (null != targetTile)
						{
							_interceptionPoint = targetTile.info.transform.position + bonusBulletOffset;
							// The tile point is adjusted for the enemy's place within its group
							// before the step compensation below.
							_interceptionPoint = target.moveComponent.GetSwarmedTargetPoint(_interceptionPoint);

							Node<MapWaypointEntity> prevTargetPoint =
								((MoveByPathComponent) target.moveComponent).GetTargetNode(iterationIndex - 1);
							if (prevTargetPoint != null)
							{
								// Pulls the point back against the enemy's facing by half the
								// tile's z-size.
								_interceptionPoint -= target.info.transform.forward*targetTile.info.bounds.extents.z;
							}
							//Target enemy with step compensation
							return _interceptionPoint;
						}
						//Prevent from ice shooting behind tile border and diminishing 
						return Vector3.zero;
					}
				}
			}
		}
		else
		{
			// A null target can never be intercepted.
			return Vector3.zero;
		}
		//Target enemy with step compensation
		return target.info.transform.position + bonusBulletOffset + target.info.transform.forward*targetSpeed*Time.timeScale*2;
	}

	protected virtual void MoveToObject(OneHitBulletEntity bullet)
	{
		Vector3 moveVector = bullet.targetPoint - bullet.info.transform.position;
		// Squared distance to the aim point, compared against the previous frame's value to detect
		// overshoot.
		float magnitudeToTarget = moveVector.sqrMagnitude;
		Vector3 targetPosition = bullet.targetPoint;
		if (null != bullet.currentTarget)
		{
			targetPosition = bullet.currentTarget.info.transform.position;
		}

		// With noAdvance the bullet heads for the enemy's live position; otherwise it heads for
		// the fixed predicted point.
		bool needToHit = TranslateBullet(bullet, noAdvance ? targetPosition : bullet.targetPoint, magnitudeToTarget);

		bullet.lastMagnitudeToTarget = magnitudeToTarget;
		if (needToHit)
		{
			bullet.OnHitted();
		}
		return;
	}

	protected virtual bool TranslateBullet(OneHitBulletEntity bullet, Vector3 targetPosition, float magnitudeToTarget)
	{
		// Lerp fraction, for example aliveTime 0.3 × speed 2 = 0.6. Because the lerp starts from
		// the current position, each call covers that fraction of the remaining gap.
		float tLerpTranslateArrow = bullet.aliveTime*bullet.bulletSpeed;
		if (tLerpTranslateArrow < 1f)
		{
			bullet.info.transform.LookAt(bullet.targetPoint);
			bullet.info.transform.position = Vector3.Lerp(bullet.info.transform.position, targetPosition, tLerpTranslateArrow);
		}

		// Squared hit radius scaled by speed: distanceToHit 0.5 at speed 2 gives 0.25 × 4 = 1,
		// that is within one unit.
		float distanceToHit = bullet.distanceToHit*bullet.distanceToHit*(bullet.bulletSpeed*bullet.bulletSpeed);
		// A hit fires when the bullet is inside the radius, when its distance grew since the last
		// call (it overshot), or when the fraction reaches 1.
		return magnitudeToTarget < distanceToHit || bullet.lastMagnitudeToTarget < magnitudeToTarget ||
		       tLerpTranslateArrow >= 1;
	}

	protected override float CalculateBulletReachTargetTime(Transform targetBulletTransform)
	{
		float result = 0f;

		// Borrows a pooled bullet only to read its speed after applying this shooter's modifier,
		// then returns it to the pool.
		BaseBulletEntity entity = BulletsPool.GetFreeObject(ab => ab.bulletType == bulletType, bulletType);
		if (null != entity)
		{
			if (null != entity.modifierComponent && null != modifierComponent && null != modifierComponent.currentModifier)
			{
				entity.modifierComponent.ApplyModifier(modifierComponent.currentModifier, true);
			}
			if (null != targetBulletTransform)
			{
				// Example: a distance of 10 at bullet speed 2 gives 10/2/1000 = 0.005.
				float dist = (info.transform.position - targetBulletTransform.position).magnitude;
				//normalize bullet reach time with timescale = 1000
				result = dist/entity.bulletSpeed/1000;
			}
			BulletsPool.ReleaseObject(entity);
		}

		return result;
	}

	public override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		if (Vector3.zero != _interceptionPoint)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawLine(info.transform.position, _interceptionPoint);
		}
	}
	#endregion

}
