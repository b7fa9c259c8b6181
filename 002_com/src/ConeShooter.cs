/*
 * Fires one bullet that carries every enemy lying within a cone around the chosen target; the
 * cone's full angle comes from the ConeRadius modifier field. The modifier callbacks keep
 * _coneRadius in step and set the tower's wait-for-rotation angle to half of it. Shoot measures
 * each enemy in _enemiesToShoot by its angle from the target direction, as seen from the tower's
 * Bone_Y. It passes the whole group to the inherited InitializeBullet and, when the tower draws
 * gizmos, stores lines that show the cone.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.firing;
using UnityEngine;

public class ConeShooter : BulletShooter
{
	#region Variables

	#region Protected and Private Variables

	/// <summary>
	/// Full cone angle in degrees; half of it is the allowed deviation on each side of the target
	/// direction.
	/// </summary>
	protected float _coneRadius;
	private Vector3 _gizmoInterceptionPoint;
	private Vector3 _gizmoLeftVector;
	private Vector3 _gizmoRightVector;

	#endregion

	#endregion

	#region Properties

	public override float MainAbilityMultiplierDPS
	{
		get { return 2.5f; }
	}

	#endregion

	#region Public and Override Methods

	protected override void onModifierApplied(Modifier modifierToApply)
	{
		base.onModifierApplied(modifierToApply);
		if (modifierToApply.HasModifierField(ModifierFieldTypes.ConeRadius))
		{
			_coneRadius = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.ConeRadius).modValue;
			// For example, a ConeRadius of 60 gives a waitForRotationAngle of 30.
			parentTower.waitForRotationAngle = _coneRadius * 0.5f;
		}
	}

	protected override void onModifierUnapplied(Modifier modifierToUnapply)
	{
		base.onModifierUnapplied(modifierToUnapply);
		if (modifierToUnapply.HasModifierField(ModifierFieldTypes.ConeRadius))
		{
			_coneRadius = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.ConeRadius).modValue;
			parentTower.waitForRotationAngle = _coneRadius * 0.5f;
		}
	}

	protected override void onAllModifiersUnapplied()
	{
		base.onAllModifiersUnapplied();
		// The reset comes first, so the radius read next is the modifier's default value.
		modifierComponent.currentModifier.ResetToDefault();
		if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.ConeRadius))
		{
			_coneRadius = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.ConeRadius).modValue;
			parentTower.waitForRotationAngle = _coneRadius * 0.5f;
		}
	}

	public override bool Shoot(BaseEnemyEntity target)
	{
		// Only enemies already in this shooter's list can be chosen as the main target.
		if (!_enemiesToShoot.Contains(target))
		{
			return false;
		}
		if (!AbleShootToEnemyType(target))
		{
			return false;
		}

		if (null != target)
		{
			List<GameEntity> enemies = new List<GameEntity>();
			enemies.Add(target);

			Vector3 currentForward = target.info.transform.position - parentTower.Bone_Y.position;

			// Angle test example: an enemy 20 degrees off the target direction joins a 60-degree
			// cone (20 <= 30) but not a 30-degree one (20 > 15).
			foreach (BaseEnemyEntity enemy in _enemiesToShoot)
			{
				Vector3 nextForward = enemy.info.transform.position - parentTower.Bone_Y.position;

				if (Vector3.Angle(currentForward, nextForward) <= _coneRadius * 0.5f && AbleShootToEnemyType(enemy))
				{
					enemies.Add(enemy);
				}
			}

			BaseBulletEntity bulletEntity = InitializeBullet(enemies);

			if (null != bulletEntity)
			{
				if(!AbleShootToEnemyType(target))
				{
					BulletsPool.ReleaseObject(bulletEntity);
					return false;
				}
				parentTower.OnShoot();
				bulletEntity.OnShooted();
				bulletEntity.Activate();

				if (parentTower.drawGizmo)
				{
					// The gizmo point is the target flattened to the tower's height.
					Vector3 interceptionPoint = new Vector3(target.info.transform.position.x, parentTower.info.transform.position.y, target.info.transform.position.z);
					_gizmoInterceptionPoint = interceptionPoint;
					// The point is rotated about Bone_Y's up axis through the world origin, then
					// set to the tower's height.
					Vector3 leftVector = Quaternion.AngleAxis(_coneRadius * 0.5f, parentTower.Bone_Y.up) * interceptionPoint;
					Vector3 rightVector = Quaternion.AngleAxis(-_coneRadius * 0.5f, parentTower.Bone_Y.up) * interceptionPoint;
					leftVector.y = parentTower.info.transform.position.y;
					rightVector.y = parentTower.info.transform.position.y;
					_gizmoLeftVector = leftVector;
					_gizmoRightVector = rightVector;
				}
				return true;
			}

			enemies.Clear();
			enemies.TrimExcess();
		}
		return false;
	}

	public override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		// A zero point means no shot has been recorded, so nothing is drawn.
		if (Vector3.zero != _gizmoInterceptionPoint)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(parentTower.info.transform.position, _gizmoInterceptionPoint);
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(parentTower.info.transform.position, _gizmoLeftVector);
			Gizmos.DrawLine(parentTower.info.transform.position, _gizmoRightVector);
		}

	}
	#endregion

}
