/*
 * Magic shooter that owns its bullet pool, created at warm-up under a per-shooter container inside
 * the "_Bullets" scene object. Shoot takes a bullet through InitializeBullet and moves the shooter
 * above the target in x and z. It then triggers the parent's shoot effects and launches the
 * bullet. The bullet's Update calls ShootAlgorithm each frame, which lerps the bullet toward its
 * target and calls OnHitted once TranslateBullet reports a hit.
 */
using com.fenbenix.td.utils.pool;
using System;
using UnityEngine;
using System.Collections.Generic;
using com.fenbenix.td.utils;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.firing;

public class BaseMagicBulletShooter : BaseMagicShooter
{
    protected ReusableObjectPool<IShootable> _bulletsPool;
    public string bulletType;
	
    private Transform _bulletsContainer;	
	
    private GameObject _bulletsPoolContainer;
	
	public override void WarmUp()
	{
		base.WarmUp();
		
        // Requires a scene object named "_Bullets"; without it Find returns null and reading
        // transform throws.
        _bulletsContainer = GameObject.Find("_Bullets").transform;
		
        // Five bullets are pre-created; an empty pool leaves the shooter marked as not warmed up.
        PoolBullets(5);

        if (_bulletsPool.Size < 1)
            isWarmedUp = false;
	}
    public override void ResetEntity()
    {
        base.ResetEntity();

        // Moves every pooled bullet's spawn point back to the shooter and deactivates it, whether
        // in flight or idle.
        foreach (IShootable bullet in _bulletsPool.AllObjects)
        {
            bullet.spawnPosition = info.transform.position;
            bullet.Deactivate();
        }
    }

    private void PoolBullets(int bulletsCount)
    {
        if (_bulletsPoolContainer == null)
        {
            // The container name uses parentEntity, so parentEntity must be set before WarmUp;
            // BaseMagicEntity does this.
            _bulletsPoolContainer = new GameObject("_BulletsContainer_" + parentEntity.name);
        }

        _bulletsPoolContainer.transform.parent = _bulletsContainer;
        _bulletsPoolContainer.transform.position = info.transform.position;

        LinkedList<IShootable> bullets = new LinkedList<IShootable>();

        for (int i = 0; i < bulletsCount; i++)
        {
            bullets.AddLast(CreateBullet(bulletType, i));
        }

        // When the pool has no free bullet, the creator builds one from the argument's string form
        // and numbers it by the current pool size.
        _bulletsPool = new ReusableObjectPool<IShootable>(new DefaultCreator<IShootable>(delegate(object arg) { return CreateBullet(arg.ToString(), _bulletsPool.Size); }), bullets);
    }

    private IShootable CreateBullet(string strBulletType, int index)
    {
        // Prefabs are looked up by the lowercased bullet type; new bullets start at the shooter
        // under the pool container.
        GameObject bullet = (GameObject)Instantiate(Library.instance.GetBulletByName(strBulletType.ToLower()),
                info.transform.position, Quaternion.identity);
        if (null != bullet)
        {
            bullet.transform.parent = _bulletsPoolContainer.transform;

            BaseBulletEntity bulletEntity = bullet.GetComponent<BaseBulletEntity>();

            bulletEntity.info.transform.name = "Bullet#" + index;
            bulletEntity.bulletType = strBulletType;
            bulletEntity.spawnPosition = info.transform.position;
            bulletEntity.Deactivate();

			return bulletEntity;
        }

        return null;
    }
	
	public override void ShootAlgorithm(IShootable bullet)
	{
		// The explicit cast requires the bullet to be a OneHitBulletEntity; any other bullet type
		// throws here.
		MoveToObject((OneHitBulletEntity)bullet);
	}
	
	public override bool Shoot(GameEntity target)
	{
	    // The guard checks currentTargetToShoot, but the bullet is aimed at the target argument.
	    if (null != currentTargetToShoot)
	    {
	        BaseBulletEntity bullet = InitializeBullet(new GameEntity[] {target});
	        if (null != bullet)
	        {
                // A bullet for a target this shooter cannot hit goes straight back to the pool,
                // and nothing is launched.
                if (!AbleShootToEnemyType(target))
                    {
                        _bulletsPool.ReleaseObject(bullet);
                        return false;
                    }

                //set position equal to the enemy, but stay at the tower's height (aka x and z positioned)
                info.transform.position = new Vector3(target.info.transform.position.x, info.transform.position.y, target.info.transform.position.z);

                //notify entity to run shoot animation
				parentEntity.OnShoot();
				
				// OnShooted runs before Activate, so per-shot state is reset before the bullet's
				// first Update.
				bullet.OnShooted();
				bullet.Activate();
				return true;
			}
		} 

		return false;
	}
	
	protected virtual BaseBulletEntity InitializeBullet(GameEntity[] targets)
	{
	    BaseBulletEntity bullet = null;

		// Returns null without a warning when the pool is empty or no current modifier exists; the
		// warning covers only a pool with no free bullet.
		if (_bulletsPool.Size > 0 && _modifierComponent != null && _modifierComponent.currentModifier != null)
		{
		    bullet = _bulletsPool.GetFreeObject(bulletType) as BaseBulletEntity;
		    if (bullet != null)
		    {
			    bullet.spawnPosition = info.transform.position;

		        bullet.parentShooter = this;

		        // The new list copies the array, so the RemoveAt inside the list overload cannot
		        // touch the caller; Vector3.zero makes the first target's position the aim point.
		        bullet.InitializeWithTargetAndModifier(new List<GameEntity>(targets),
		            modifierComponent.currentModifier,
		            abilityComponent.abilities,
		            ShootAlgorithm,
		            Vector3.zero);
		    }
		    else
		    {
		        Logger.LogWarning("There is not enough bullets in the pool. Increase pool size or decrease fire rate.");
		    }
		}

        return bullet;
	}

    protected virtual void MoveToObject(OneHitBulletEntity bullet)
    {
		//what if bullet is null? no action should be taken
        if (bullet != null && bullet.currentTarget != null)
        {
			// Squared distance avoids a square root; it is stored only after TranslateBullet, so
			// that call compares against the previous frame's value.
			Vector3 difference = bullet.currentTarget.info.transform.position - bullet.info.transform.position;
            float lenToTargetSqr = difference.sqrMagnitude;

            bool hitTarget = TranslateBullet(bullet, bullet.currentTarget.info.transform.position, lenToTargetSqr);
            bullet.lastMagnitudeToTarget = lenToTargetSqr;

            bullet.info.transform.LookAt(bullet.currentTarget.info.transform.position);

            if (hitTarget)
            {
                bullet.OnHitted();
            }
        }
    }
	
	/// <summary>
	/// The lerp parameter is seconds alive × speed × timeScale, and the lerp starts from the
	/// current position. With speed 2 after 0.25 s it is 0.5, closing half the remaining gap; from
	/// 0.5 s on no move happens and a hit is reported. The hit radius test uses distanceToHit² ×
	/// speed² × timeScale. With distanceToHit 3 and speed 2 that is 36, meaning within 6 units. A
	/// distance larger than last frame's also counts as a hit.
	/// </summary>
	protected virtual bool TranslateBullet(OneHitBulletEntity bullet, Vector3 targetPosition, float magnitudeToTarget)
	{
        float aliveTime = bullet.aliveTime * bullet.bulletSpeed * Time.timeScale;
        if (aliveTime < 1)
        {
            //changed aliveTime to be interpolation parameter. which must be between [0 and 1]
            bullet.info.transform.position = Vector3.Lerp(bullet.info.transform.position, targetPosition, aliveTime);
        }

        float minDistanceToTargetSqr = bullet.distanceToHit * bullet.distanceToHit * bullet.bulletSpeed * bullet.bulletSpeed * Time.timeScale;

		//very bad checking for targeting
        return (magnitudeToTarget < minDistanceToTargetSqr ||
                bullet.lastMagnitudeToTarget < magnitudeToTarget ||
                aliveTime >= 1
                );
    }
}
