/*
 * When its base apply succeeds and the settings name a type and a positive count, spawns that many
 * enemies at the source enemy's path position through WavesManager, each delayed by
 * spawnEnemyDelay times its index.
 */
namespace com.fenbenix.td.affecting.abilities
{
using com.fenbenix.td.affecting.modifiers;
using FlagsHelper=com.fenbenix.td.utils.FlagsHelper;

public class AbilitySpawner : Ability
{
	public AbilitySpawner()
	{
	}
	
	public AbilitySpawner(AbilitySettingsSL settings) : base(settings)
	{
	}

	override public bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
	{
		if(base.ApplyToModifier(ref modifier,damageModifier))
		{
			if(settings.spawnEnemyType != null && settings.spawnEnemyCount > 0)
			{
				// The spawned enemies inherit the source's checkpoints, target checkpoint, current
				// node and waveState.
				BaseEnemyEntity owner = (BaseEnemyEntity)parentComponent.parentAffect.Source;
				if(null != owner) {
					MoveByPathComponent moveComponent=(MoveByPathComponent)owner.moveComponent;
					if(WavesManager.Instance != null && null != moveComponent)
					{
						for(int i=0;i < settings.spawnEnemyCount;i++) 
						{
							// Example: delay 0.5 and count 3 give delays 0, 0.5 and 1.
							WavesManager.Instance.SpawnEnemyWithDelay(settings.spawnEnemyType,null, moveComponent.CheckpointNodes, moveComponent.TargetCheckpointIndex, moveComponent.CurrentNode,0, owner.waveState, settings.spawnEnemyDelay * i);
						}
					}
				}
			// Returns true once the settings are valid, even if no owner, manager or move
			// component allowed a spawn.
			return true;
			}
		}
		return false;
	}
}
}
