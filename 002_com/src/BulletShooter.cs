/*
 * Fires pooled bullet entities at enemies on behalf of a tower. WarmUp picks the bullet type, with
 * a non-empty setting overriding the serialized field. It then creates two bullets of that type
 * and two of each upgrade's bullet type, and adds them to one static pool shared by every
 * BulletShooter. Shoot draws a free bullet of the current type through InitializeBullet, binds it
 * to the targets and the current modifier, then activates it. ShootAlgorithm is the callback
 * handed to each bullet, and here it hits at once. Trigger entries record path tiles in range with
 * an estimated bullet travel time, which InterceptorShooter reads when predicting where to aim.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.ai;
using com.fenbenix.td.core;
using com.fenbenix.td.firing;
using com.fenbenix.td.map;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;
using UnityEngine;

public class BulletShooter : BaseShooter
{
	#region Variables

	#region Serialized Variables

	public string bulletType;

	#endregion

	#region Protected and Private Variables

	private string _defaultBulletType;

	/// <summary>
	/// Static, so every shooter shares one pool; each WarmUp adds its own batch through AddSource
	/// instead of building a new pool.
	/// </summary>
	public static ReusableObjectPool<BaseBulletEntity> BulletsPool;
	private static Transform BulletsContainer;
	public static GameObject BulletsPoolContainer;

	protected Dictionary<MapWaypointEntity, float> _tilesInRange;
	protected Vector3 _targetPoint;

	#endregion

	#endregion

	#region Getters/Setters

	public Dictionary<MapWaypointEntity, float> TilesInRange
	{
		get { return _tilesInRange; }
	}

	public Vector3 targetPoint
	{
		get { return _targetPoint; }
	}

	#endregion

	#region Public and Override Methods

	public override void WarmUp()
	{
		base.WarmUp();
		_tilesInRange = new Dictionary<MapWaypointEntity, float>();
		if (null == BulletsContainer)
		{
			// A scene object named _Bullets must exist; GameObject.Find returns null otherwise,
			// and reading .transform then throws.
			BulletsContainer = GameObject.Find("_Bullets").transform;
		}
		if (!string.IsNullOrEmpty(_geEntitySL.setting.bulletType))
		{
			bulletType = _geEntitySL.setting.bulletType;
		}
		// Kept so ResetEntity can restore the starting type after anything changes bulletType.
		_defaultBulletType = bulletType;
		PoolBullets(2);
		// The shooter stays not warmed up when no bullets exist, for example when bulletType is
		// empty, PoolBullets returns early and no pool was built yet.
		if (BulletsPool == null || (BulletsPool != null && BulletsPool.Size < 1))
		{
			isWarmedUp = false;
		}
	}

	public override void ResetEntity()
	{
		base.ResetEntity();
		bulletType = _defaultBulletType;
		// Outside Play and Pause, every pooled bullet of this type is deactivated, including
		// bullets fired by other shooters of the same type, because the pool is shared.
		if (GameManager.Instance.currentGameState != GameStates.Play &&
		    GameManager.Instance.currentGameState != GameStates.Pause && BulletsPool != null)
		{
			foreach (BaseBulletEntity bullet in BulletsPool.AllObjects)
			{
				if (bullet.bulletType == bulletType)
				{
					bullet.Deactivate();
				}
			}
		}
	}

	private void PoolBullets(int bulletsCount)
	{
		if (string.IsNullOrEmpty(bulletType))
		{
			return;
		}
		if (BulletsPoolContainer == null)
		{
			BulletsPoolContainer = new GameObject("_BulletsContainer");
		}
		BulletsPoolContainer.transform.parent = BulletsContainer;
		BulletsPoolContainer.transform.position = Vector3.zero;
		LinkedList<BaseBulletEntity> newBullets = new LinkedList<BaseBulletEntity>();
		// With bulletsCount 2 and one upgrade naming another type, four bullets are created, two
		// of each type.
		for (int i = 0; i < bulletsCount; i++)
		{
			newBullets.AddLast(CreateBullet(bulletType, i));
		}

		if (entitySL.upgrades != null && entitySL.upgrades.Length > 0)
		{
			for (int i = 0; i < entitySL.upgrades.Length; i++)
			{
				if (!string.IsNullOrEmpty(entitySL.upgrades[i].bulletType))
				{
					for (int j = 0; j < bulletsCount; j++)
					{
						// Upgrade bullets store a lowercased bulletType, so the type filter in
						// InitializeBullet matches them only if bulletType is also lowercase.
						newBullets.AddLast(CreateBullet(entitySL.upgrades[i].bulletType.ToLower(), j));
					}
				}
			}
		}
		if (BulletsPool == null)
		{
			// The creator builds extra bullets on demand: its argument is turned into the type
			// name, and the current pool size becomes the name index.
			BulletsPool = new ReusableObjectPool<BaseBulletEntity>
				(new DefaultCreator<BaseBulletEntity>(arg => CreateBullet(arg.ToString(), BulletsPool.Size)), newBullets);
		}
		else
		{
			BulletsPool.AddSource(newBullets);
		}
	}

	private BaseBulletEntity CreateBullet(string strBulletType, int index)
	{
		// The prefab lookup always uses the lowercased type, while the bullet keeps the type
		// string as passed in.
		var ballet = (GameObject)Instantiate(Library.instance.GetBulletByName(strBulletType.ToLower()),
		                                     BulletsPoolContainer.transform.position, Quaternion.identity);
		if (null != ballet)
		{
			ballet.transform.parent = BulletsPoolContainer.transform;
			BaseBulletEntity bullet = ballet.GetComponent<BaseBulletEntity>();
			bullet.info.transform.name = "Bullet" + strBulletType + " #" + index;
			bullet.bulletType = strBulletType;
			// Pooled bullets start inactive, and Shoot activates them.
			bullet.Deactivate();
			return bullet;
		}
		return null;
	}

	public override void ShootAlgorithm(IShootable bullet)
	{
		// No travel is simulated: the bullet hits as soon as the callback runs, while subclasses
		// override this with movement.
		bullet.OnHitted();
	}

	public override bool Shoot(BaseEnemyEntity target)
	{
		if (null != target && !string.IsNullOrEmpty(bulletType))
		{
			if (!AbleShootToEnemyType(target))
			{
				return false;
			}
			BaseBulletEntity bulletEntity = InitializeBullet(new List<GameEntity> { target });
			if (null != bulletEntity)
			{
				// The tower is notified first, then the bullet, and the bullet is activated last.
				parentTower.OnShoot();
				bulletEntity.OnShooted();
				bulletEntity.Activate();
				return true;
			}
		}
		return false;
	}

	public override bool Shoot(BaseBulletEntity bullet)
	{
		if (null != bullet)
		{
			if (!AbleShootToEnemyType(bullet.currentTarget as BaseEnemyEntity))
			{
				// A bullet whose target cannot be shot goes back to the pool instead of being
				// fired.
				BulletsPool.ReleaseObject(bullet);
				return false;
			}
			parentTower.OnShoot();
			bullet.OnShooted();
			bullet.Activate();
			return true;
		}
		return false;
	}

	protected virtual BaseBulletEntity InitializeBullet(List<GameEntity> targets)
	{
		BaseBulletEntity bullet = null;
		// Without a current modifier no bullet is drawn, because the bullet is configured from it,
		// and null is returned.
		if (BulletsPool.Size > 0 && _modifierComponent != null && _modifierComponent.currentModifier != null)
		{
			bullet = BulletsPool.GetFreeObject(ab => ab.bulletType == bulletType, bulletType);
			if (bullet != null)
			{
				// Spawns one unit ahead of the shooter along its local forward axis.
				bullet.spawnPosition = info.transform.TransformPoint(Vector3.forward);
				bullet.parentShooter = this;
				bullet.InitializeWithTargetAndModifier(targets, modifierComponent.currentModifier,
				                                       abilityComponent.Clone(entityType, false), ShootAlgorithm,
				                                       Vector3.zero);
				if (null != bullet.currentTarget)
				{
					_lastTargetPoint = bullet.currentTarget.info.transform.position;
				}
			}
			else
			{
				Logger.LogWarning("There is not enough bullets in the pool. Increase pool size or decrease fire rate.");
			}
		}
		return bullet;
	}

	public override void OnTriggerEnter(Collider collider)
	{
		base.OnTriggerEnter(collider);

		MapWaypointEntity entity = (MapWaypointEntity)collider.transform.GetComponent(typeof(MapWaypointEntity));

		if (entity != null)
		{
			// Only these tile types count as path tiles worth timing; any other collider with a
			// waypoint is ignored.
			if (entity.tileType == TileTypes.Start || entity.tileType == TileTypes.Finish ||
				entity.tileType == TileTypes.Prime || entity.tileType == TileTypes.Random_Totem ||
				entity.tileType == TileTypes.Random_Rune_Pathable || entity.tileType == TileTypes.Build_Pathable ||
				entity.tileType == TileTypes.Path || entity.tileType == TileTypes.Build_Pathable_Static)
			{
				// Each tile is timed once, on its first entry; later entries keep the first time.
				if (!_tilesInRange.ContainsKey(entity))
				{
					float time = CalculateBulletReachTargetTime(entity.info.transform);
					_tilesInRange.Add(entity, time);
				}
			}
		}
	}
	
	protected virtual float CalculateBulletReachTargetTime(Transform targetBulletTransform)
	{
		// The base shooter does not estimate travel time, so every tile gets zero.
		return 0f;
	}

	#endregion

	#region Monobehaviour Methods

	void OnDestroy()
	{
		// The pool and both containers are static, so destroying any one shooter clears the shared
		// pool and drops the container references for all shooters.
		if (BulletsPool != null && BulletsPool.AllObjects.Count() > 0)
		{
			BulletsPool.Clear();
		}

		if (null != BulletsPoolContainer)
		{
			BulletsPoolContainer = null;
		}
		if (null != BulletsContainer)
		{
			BulletsContainer = null;
		}
	}

	#endregion
}
