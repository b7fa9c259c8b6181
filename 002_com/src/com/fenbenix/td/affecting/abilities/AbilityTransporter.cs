/*
 * Spawns extra enemies when the source enemy dies. Start subscribes SpawnTransporters to the
 * source's onDie and adds spawnEnemyCount to the wave's totalCreepsCount in advance, and
 * Deactivate unsubscribes it. SpawnTransporters unsubscribes itself first, then spawns only if the
 * destination is dead, no kill-all is running and the current stage is a battle or absent. The new
 * enemies start at the owner's current node with checkpoint index 1.
 */
namespace com.fenbenix.td.affecting.abilities
{
using System;
using UnityEngine;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;

using Node = com.fenbenix.td.ai.Node<com.fenbenix.td.map.MapWaypointEntity>;

public class AbilityTransporter : Ability
{
	public AbilityTransporter()
	{
	}
	
	public AbilityTransporter(AbilitySettingsSL settings) : base(settings)
	{
	}

	public override void Start ()
	{
		base.Start ();
		if(null != parentComponent && null != parentComponent.parentAffect 
		   && parentComponent.parentAffect.Source != null && parentComponent.parentAffect.Source is BaseEnemyEntity) 
		{
			((BaseEnemyEntity)parentComponent.parentAffect.Source).onDie += SpawnTransporters;
		}
		// The wave total is raised at start, before any spawn, so it already counts the enemies
		// this ability may add.
		BaseEnemyEntity owner = (BaseEnemyEntity)parentComponent.parentAffect.Source;
		if(owner.waveState != null)
		{
			owner.waveState.totalCreepsCount += settings.spawnEnemyCount;
		}
	}

	public void SpawnTransporters(object sender, System.EventArgs e)
	{
		((BaseEnemyEntity)sender).onDie -= SpawnTransporters;
		if(null != parentComponent && null != parentComponent.parentAffect 
		   && parentComponent.parentAffect.Destination != null && settings.spawnEnemyType != null 
		   && settings.spawnEnemyCount > 0 && !((BaseEnemyEntity)parentComponent.parentAffect.Destination).isAlive)
					{
						BaseEnemyEntity owner = (BaseEnemyEntity)parentComponent.parentAffect.Source;
						if(null != owner) {
							MoveByPathComponent moveComponent=(MoveByPathComponent)owner.moveComponent;
							if(WavesManager.Instance != null && null != moveComponent && !WavesManager.Instance.KillAllInProgress)
							{
							if(WavesManager.Instance.CurrentTimerStage == null || WavesManager.Instance.CurrentTimerStage.type == StageType.Battle)
								{
									for(int i=0;i < settings.spawnEnemyCount;i++) 
							{
								// Example: delay 0.5 and count 2 give 0.5 and 1; unlike
								// AbilitySpawner, the first enemy is delayed as well.
								WavesManager.Instance.SpawnEnemyWithDelay(settings.spawnEnemyType,null, moveComponent.CheckpointNodes,1, moveComponent.CurrentNode,0, owner.waveState, settings.spawnEnemyDelay * (i + 1));
									}
							}
						}
				}
			}
	}

	/// <summary>
	/// Unsubscribing here stops a spawn after the ability ends; removing a handler that is not
	/// subscribed does nothing.
	/// </summary>
	public override void Deactivate ()
	{
		if(null != parentComponent && null != parentComponent.parentAffect 
		   && parentComponent.parentAffect.Source != null && parentComponent.parentAffect.Source is BaseEnemyEntity) 
		{
			((BaseEnemyEntity)parentComponent.parentAffect.Source).onDie -= SpawnTransporters;
		}
		base.Deactivate ();
	}
}
}
