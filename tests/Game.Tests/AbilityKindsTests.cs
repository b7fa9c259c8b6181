/*
 * Tests the tower ability kinds (stun, damage over time, knockback and chain) by watching a
 * creep's Speed and Health fields in Level01. FirstTarget loads the level, places the tower on
 * tile t_2_0, starts the game, calls a wave and waits for the tower to aim at a creep. The chain
 * test places its tower only after three creeps are out, so the target has a neighbour to pass
 * damage to. The comments pair 45 frames with 2.25 s, so the limits here count 20 frames to a
 * second.
 */
using System;
using System.Linq;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class AbilityKindsTests : EngineFixture
	{
		/// <summary>The tower placed in Level01 and the first creep it aims at.</summary>
		static BaseEnemyEntity FirstTarget(Cards key)
		{
			LevelSessionTests.LoadL1();
			WavesManager.Instance.DifficultyCoef = 10; // the creeps outlive the hits
			BaseTowerEntity tower = MapManager.Instance.PlaceTower(new Card { Key = key, EvolLevel = 1 }, GameObject.Find("t_2_0").GetComponent<FieldTileEntity>());
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			// If no creep comes in range within 400 frames, the assert fails the test rather than
			// returning null.
			Assert.True(Engine.RunUntil(() => tower.shooter.currentEnemyToShoot != null, 400), "no creep came in range");
			return tower.shooter.currentEnemyToShoot;
		}

		[Fact]
		public void AStunOnAttackStopsTheHitCreepForItsDuration()
		{
			BaseEnemyEntity creep = FirstTarget(Cards.Stun_tower);
			// The speed is read once the tower aims but before its first hit lands, so it is the
			// creep's unslowed baseline.
			float speed = Field(creep, ModifierFieldTypes.Speed);
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Speed) == 0, 60), "the creep was not stunned");
			// The stun has ended only when the speed returns exactly to the baseline.
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Speed) == speed, 40), "the stun did not end after 1 s");
		}

		[Fact]
		public void ADotDamagesTheCreepOnEachTickAfterTheHit()
		{
			BaseEnemyEntity creep = FirstTarget(Cards.Poison_tower);
			float health = Field(creep, ModifierFieldTypes.Health);
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Health) < health, 60), "no hit");
			// The health is read just after the direct hit, so that hit is not counted again in
			// the tick check below.
			float hit = Field(creep, ModifierFieldTypes.Health);
			Engine.RunUntil(() => false, 45); // 2.25 s: the 4 ticks of 0.5 s, before the next hit (2 s after) lands
			// Four ticks that take 1 health each give hit - 4, compared exactly.
			Assert.Equal(hit - 4, Field(creep, ModifierFieldTypes.Health));
		}
	
		[Fact]
		public void AKnockbackOnAttackSendsTheHitCreepBackForItsDuration()
		{
			BaseEnemyEntity creep = FirstTarget(Cards.KNB_tower);
			float speed = Field(creep, ModifierFieldTypes.Speed);
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Speed) < speed, 60), "the creep was not knocked back");
			// The ability puts -1 in place of the speed; the creep's speed reads 0 (its lower bound) meanwhile.
			Assert.Equal(0, Field(creep, ModifierFieldTypes.Speed));
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Speed) == speed, 20), "the knockback did not end after 0.5 s");
		}

		[Fact]
		public void AChainPassesAShareOfTheHitToACreepNearTheTarget()
		{
			LevelSessionTests.LoadL1();
			WavesManager.Instance.DifficultyCoef = 10;
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			// The array is rebuilt on every call, so each check sees only the pool's creeps that
			// are active and alive at that moment.
			Func<BaseEnemyEntity[]> creeps = () => WavesManager.Instance.EnemyPool.BusyObjects.Where(c => c.isActive && c.isAlive).ToArray();
			Assert.True(Engine.RunUntil(() => creeps().Length >= 3, 400), "the creeps did not come");
			BaseTowerEntity tower = MapManager.Instance.PlaceTower(new Card { Key = Cards.Chain_tower, EvolLevel = 1 }, GameObject.Find("t_2_0").GetComponent<FieldTileEntity>());
			Assert.True(Engine.RunUntil(() => creeps().Any(c => Field(c, ModifierFieldTypes.Health) < 40), 100), "no hit");
			BaseEnemyEntity target = tower.shooter.currentEnemyToShoot;
			// The test takes 40 as a creep's full health, so the target has taken a direct hit of
			// 2.
			Assert.Equal(40 - 2, Field(target, ModifierFieldTypes.Health));
			Engine.RunUntil(() => false, 10); // 0.5 s, before the next shot
			Assert.Contains(creeps(), c => c != target && Field(c, ModifierFieldTypes.Health) == 40 - 1); // half the hit's 2
		}
	}
}
