/*
 * Hides an enemy and moves it ahead along its path. ApplyToModifier rolls against settings.chance
 * to set CouldBeApplied and plays the FX; when the base apply succeeds, it starts
 * TeleportCoroutine on the parent affect, and it returns false in every case. At the end of the
 * frame the coroutine deactivates and hides the owner that WarmUp stored, then picks a node
 * settings.stepCount ahead. UnTeleport runs from UnapplyFromModifier or, when chance is 0, from
 * Update after tickSize seconds, and it shows the enemy again and restarts its path from that
 * node.
 */
namespace com.fenbenix.td.affecting.abilities
{
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.affecting.modifiers;

using Node = com.fenbenix.td.ai.Node<com.fenbenix.td.map.MapWaypointEntity>;

public class AbilityTeleporter : Ability
{
	/// <summary>
	/// Destination chosen by the coroutine; UnTeleport clears it after use, so a second call does
	/// not move the enemy again.
	/// </summary>
	protected Node _teleportNode;
	protected BaseEnemyEntity _abilityOwnerEntity;
	/// <summary>
	/// Seconds until Update un-teleports; 0 means no return is pending.
	/// </summary>
	protected float _unApplyTime = 0;
	protected float _unApplyTimer = 0;

	public AbilityTeleporter()
	{
	}
	
	public AbilityTeleporter(AbilitySettingsSL settings) : base(settings)
	{
	}

	override protected void AddAbilityFX() {
		base.AddAbilityFX();
		// With a positive fx duration the FX destroys itself after that time and is removed from
		// _abilityFXs.
		if(null != _abilityFX && settings.fx.duration > 0)
		{
			AutoDestroyer autoD = _abilityFX.AddAutoDestroyer();
			autoD.InitWithGameManager();
			autoD.SetDelay = settings.fx.duration;
			autoD.Run ();
			_abilityFXs.Remove(_abilityFX);
		}
		
	}

	public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
	{
		if(settings.chance != 0)
		{
			CouldBeApplied = true;
			System.Random chanceGenerator = new System.Random();
			// NextDouble lies in [0, 1); with chance 0.3 a roll of 0.45 sets CouldBeApplied to
			// false.
			float chance = (float)chanceGenerator.NextDouble ();
			if(chance > settings.chance)
				CouldBeApplied = false;
		}
		AddAbilityFX();
		//teleportLogic
		if(base.ApplyToModifier(ref modifier,damageModifier))
		{
			// ждем пока изменит транформ
			parentComponent.parentAffect.StartCoroutine(TeleportCoroutine());

		}
		// Returns false even after a successful apply.
		return false;
	}

	public override void WarmUp ()
	{
		base.WarmUp ();
		_abilityOwnerEntity = parentComponent.parentAffect.Destination as BaseEnemyEntity;
	}
	
	IEnumerator TeleportCoroutine()
	{
		yield return new WaitForEndOfFrame();
		// An owner that cannot move is left in place.
		if(null != _abilityOwnerEntity && null != _abilityOwnerEntity.moveComponent && !_abilityOwnerEntity.moveComponent.isAbleToMove)
			yield break;
		if(null != _abilityOwnerEntity && _abilityOwnerEntity.isActive && _abilityOwnerEntity.isAlive)
		{
			MoveByPathComponent moveComponent=(MoveByPathComponent)_abilityOwnerEntity.moveComponent;
			
			if(null!=moveComponent)
			{
				_abilityOwnerEntity.SetActive(false);
				_abilityOwnerEntity.HideAll(false);
				// The node is chosen by the move component from settings.stepCount.
				_teleportNode= moveComponent.GetTargetNodeOrBeforeFinish(settings.stepCount) ;
				_unApplyTime = settings.tickSize;
				_unApplyTimer = 0;
			}
		}
	}
	
	public override void Update ()
	{
		base.Update();
		// The timed return runs only for chance 0; chance-based teleports wait for
		// UnapplyFromModifier.
		if(settings.chance != 0)
			return;
		if(IsWorking && _unApplyTime > 0)
		{
			_unApplyTimer += Time.deltaTime;
			if(_unApplyTimer >= _unApplyTime)
			{
				UnTeleport();
				_unApplyTime = 0;
			}
		}
	}

	public override  bool UnapplyFromModifier(ref Modifier modifier)
	{
		if(base.UnapplyFromModifier(ref modifier)) 
		{
			UnTeleport();
		return true;
		}
		return false;
	}

	void UnTeleport()
	{

		if(null!=_abilityOwnerEntity)
		{
			_abilityOwnerEntity.SetActive(true);
			_abilityOwnerEntity.HideAll(true);
			if(null!=_abilityOwnerEntity && _teleportNode !=null)
			{
				MoveByPathComponent moveComponent=(MoveByPathComponent)_abilityOwnerEntity.moveComponent;
				if(null!=moveComponent)
				{
					// Movement is off while the path is rebuilt from the teleport node and reset,
					// then on again before the enemy is placed on that node.
					moveComponent.isAbleToMove = false;
					moveComponent.InitPath(moveComponent.CheckpointNodes,moveComponent.TargetCheckpointIndex, _teleportNode);
					moveComponent.Reset();
					moveComponent.isAbleToMove = true;
					_abilityOwnerEntity.info.transform.position=_teleportNode.Value.info.transform.position;
				}
				
				AddAbilityFX();
				_teleportNode = null;
			}
		}
	}
}
}
