/*
 * Fires bullets that pass through targets: each flies to the predicted interception point and,
 * once it has hit, keeps moving in a straight line. WarmUp reads the fly distance and hit count
 * from the current modifier. ShootAlgorithm switches each bullet between MoveToObject and
 * MoveStraight using its Hitted flag. Shoot stores the target's mesh offset in _offset, and every
 * later aim adds it to targetPoint. Since _offset is one field per shooter, it holds the most
 * recent target's offset for every bullet in flight.
 */
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.firing;
using UnityEngine;

public class LinearShooter : InterceptorShooter
{
	#region Variables

	#region Protected and Private Variables

	private float _bulletFlyDistance;
	private float _bulletHitsAmount;
	private Vector3 _offset;

	#endregion

	#endregion

	#region Properties

	public override float MainAbilityMultiplierDPS
	{
		get
		{
			return 3.0f;
		}
	}

	public float bulletFlyDistance
	{
		get { return _bulletFlyDistance; }
	}

	public float bulletHitsAmount
	{
		get { return _bulletHitsAmount; }
	}
	#endregion

	#region Public and Override Methods

	public override void WarmUp()
	{
		base.WarmUp();
		_bulletFlyDistance = _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.BulletFlyDistance).modValue;
		_bulletHitsAmount = _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.BulletHitsAmount).modValue;
	}

	public override void ShootAlgorithm(IShootable bullet)
	{
		if (GameManager.Instance.currentGameState != GameStates.Pause)
		{
			MultiHitBulletEntity multiHitBulletEntity = (MultiHitBulletEntity)bullet;
			if (!multiHitBulletEntity.Hitted)
			{
				MoveToObject(multiHitBulletEntity);
			}
			else
			{
				MoveStraight(multiHitBulletEntity);
			}
		}
	}

	public override bool Shoot(BaseEnemyEntity target)
	{
		if (null != target)
		{
			// The target's moveComponent must exist here, or reading its offset throws.
			_offset = target.moveComponent.meshOffsetVector;
		}
		return base.Shoot(target);
	}

	protected virtual void MoveStraight(MultiHitBulletEntity bullet)
	{
		// Moves speed × 150 × deltaTime per axis each call; for example, speed 0.1 at 60 frames
		// per second gives 0.25 units along the direction.
		bullet.info.transform.Translate(new Vector3(bullet.NormalizedTranslateVector.x*bullet.bulletSpeed*150*Time.deltaTime,
		                                            bullet.NormalizedTranslateVector.y*bullet.bulletSpeed*150*Time.deltaTime,
		                                            bullet.NormalizedTranslateVector.z*bullet.bulletSpeed*150*Time.deltaTime),
		                                Space.World);
	}

	protected virtual void MoveToObject(MultiHitBulletEntity bullet)
	{
		Vector3 moveVector = bullet.targetPoint + _offset - bullet.info.transform.position;
		float magnitudeToTarget = moveVector.sqrMagnitude;
		bool needToHit = TranslateBullet(bullet, magnitudeToTarget);
		bullet.lastMagnitudeToTarget = magnitudeToTarget;
		bullet.info.transform.LookAt(bullet.targetPoint + _offset);
		if (needToHit)
		{
			bullet.OnHitted();
		}
		return;
	}

	protected virtual bool TranslateBullet(MultiHitBulletEntity bullet, float magnitudeToTarget)
	{
		// Unlike the base version this is scaled by timeScale, and the lerp below starts from
		// startPosition, so 0.5 places the bullet exactly midway.
		float tLerpTranslateArrow = bullet.aliveTime*bullet.bulletSpeed*Time.timeScale;
		bullet.info.transform.LookAt(bullet.targetPoint + _offset);
		if (tLerpTranslateArrow < 1f)
		{
			bullet.info.transform.position = Vector3.Lerp(bullet.startPosition, bullet.targetPoint + _offset, tLerpTranslateArrow);
		}

		// Squared hit radius, also scaled by timeScale; the hit conditions below match the base
		// version.
		float distanceToHit = bullet.distanceToHit*bullet.distanceToHit*(bullet.bulletSpeed*bullet.bulletSpeed*Time.timeScale);
		return magnitudeToTarget < distanceToHit || bullet.lastMagnitudeToTarget < magnitudeToTarget ||
		       tLerpTranslateArrow >= 1;
	}
	#endregion
}
