/*
 * Places one tower of each shooter kind on tile t_2_0 of Level01, starts the first wave, and
 * checks that the kind's shooter damages or slows the creeps. Health and Speed read a field of an
 * entity's current modifier. RunUntilHit does the shared setup and returns the live creeps once
 * any has health below 40, the creeps' starting health in these checks. The linear test follows
 * its bullet past the hit, and the zone test follows one creep into and out of the tower's range.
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
	public class ShooterKindsTests : EngineFixture
	{
		static float Health(GameEntity entity)
		{
			return entity.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue;
		}

		static float Speed(GameEntity entity)
		{
			return entity.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
		}

		static BaseTowerEntity Place(Cards key)
		{
			// A new card at evolution level 1; PlaceTower answers null when it places nothing,
			// which RunUntilHit asserts against.
			var card = new Card { Key = key, EvolLevel = 1 };
			return MapManager.Instance.PlaceTower(card, GameObject.Find("t_2_0").GetComponent<FieldTileEntity>());
		}

		/// <summary>The tower of the kind, placed in Level01; the first wave runs until a creep is hit.</summary>
		static BaseEnemyEntity[] RunUntilHit(Cards key, Type shooterKind)
		{
			LevelSessionTests.LoadL1();
			WavesManager.Instance.DifficultyCoef = 10; // the creeps outlive the hits
			BaseTowerEntity tower = Place(key);
			Assert.NotNull(tower);
			Assert.IsType(shooterKind, tower.shooter);
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			// Re-reads the pool's busy objects on each call, keeping only those both active and
			// alive.
			Func<BaseEnemyEntity[]> creeps = () => WavesManager.Instance.EnemyPool.BusyObjects.Where(c => c.isActive && c.isAlive).ToArray();
			// Health below 40 means at least one hit has landed.
			Assert.True(Engine.RunUntil(() => creeps().Any(c => Health(c) < 40), 600), "no creep was hit");
			return creeps();
		}

		[Fact]
		public void AnInterceptorTowerHitsACreep()
		{
			BaseEnemyEntity[] creeps = RunUntilHit(Cards.Air_tower, typeof(InterceptorShooter));
			// Exactly one hit of 2 landed: 40 - 2 = 38.
			Assert.Contains(creeps, c => Health(c) == 40 - 2);
		}

		[Fact]
		public void ABallisticTowerHitsACreep()
		{
			BaseEnemyEntity[] creeps = RunUntilHit(Cards.Fire_tower, typeof(BallisticShooter));
			Assert.Contains(creeps, c => Health(c) == 40 - 2);
		}

		[Fact]
		public void ALinearTowersBulletHitsACreepAndFliesOnUntilItsFlyDistance()
		{
			BaseEnemyEntity[] creeps = RunUntilHit(Cards.Ray_tower, typeof(LinearShooter));
			Assert.Contains(creeps, c => Health(c) == 40 - 2);
			// The first busy tower is the only one placed.
			BaseShooter shooter = MapManager.Instance.TowerPool.BusyObjects.First().shooter;
			// A multi-hit bullet that has already hit and is still flying.
			MultiHitBulletEntity bullet = BulletShooter.BulletsPool.BusyObjects.OfType<MultiHitBulletEntity>().FirstOrDefault(b => b.isActive && b.Hitted);
			Assert.NotNull(bullet);
			// The distance is measured from the shooter's position.
			Func<float> distance = () => Vector3.Distance(bullet.info.transform.position, shooter.info.transform.position);
			float first = distance();
			// The bullet must still be active beyond 250 and farther out than at its hit, and it
			// must then stop within 100 more frames.
			Assert.True(Engine.RunUntil(() => !bullet.isActive || distance() > 250, 100), "the bullet stopped");
			Assert.True(bullet.isActive && distance() > first, "the bullet ended before its fly distance (300)");
			Assert.True(Engine.RunUntil(() => !bullet.isActive, 100), "the bullet flew on past its fly distance");
		}

		[Fact]
		public void AConeTowerHitsACreep()
		{
			BaseEnemyEntity[] creeps = RunUntilHit(Cards.Cone_tower, typeof(ConeShooter));
			// Allows more than one hit, unlike the exact 38 of the other kinds.
			Assert.Contains(creeps, c => Health(c) <= 40 - 2);
		}

		[Fact]
		public void AZoneTowerSlowsTheCreepsWhileTheyAreInItsRange()
		{
			LevelSessionTests.LoadL1();
			WavesManager.Instance.DifficultyCoef = 10;
			BaseTowerEntity tower = Place(Cards.Flare_tower);
			Assert.IsType<ZoneShooter>(tower.shooter);
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => WavesManager.Instance.EnemyPool.BusyObjects.Any(c => c.isActive), 400), "no creep came");
			BaseEnemyEntity creep = WavesManager.Instance.EnemyPool.BusyObjects.First(c => c.isActive);
			// The creep's speed as it first becomes active, before any slowdown.
			float speed = Speed(creep);
			Assert.True(Engine.RunUntil(() => Speed(creep) < speed, 400), "the creep was not slowed");
			// Half the first speed to 3 decimal places; for example, 60 becomes 30.
			Assert.Equal(speed * 0.5f, Speed(creep), 3);
			// The speed must return exactly, the creep must be alive, and it must have left the
			// shooter's target list.
			Assert.True(Engine.RunUntil(() => Speed(creep) == speed, 600), "the slowdown did not end when the creep left");
			Assert.True(creep.isAlive);
			Assert.DoesNotContain(creep, tower.shooter.enemiesToShoot);
		}
	}
}
