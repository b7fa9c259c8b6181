/*
 * Loads Level01 with its first wave's creep type and count rewritten in memory, starts the wave
 * and returns the first live creep of that type. Each test then runs the engine with RunUntil and
 * reads creep fields to check an ability's amounts and timing. The optional data hook runs after
 * the boot but before the level loads, so setting edits made there, such as a cooldown or
 * Antistealth's tower ability, are in place when the level's objects are created. Hit comes from
 * CreepAbilitiesTests.
 */
using System;
using System.Linq;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The creep abilities of creeps.xml's group "abilities" (n_base_creep_mod2..), each creep in Level01's first wave.</summary>
	public class CreepAbilities2Tests : EngineFixture
	{
		/// <summary>
		/// Lists the pool's busy creeps that are active, alive and of the given type. Pooled
		/// objects can stay busy while inactive, which is why the extra checks are needed.
		/// </summary>
		internal static BaseEnemyEntity[] Creeps(string type)
		{
			return WavesManager.Instance.EnemyPool.BusyObjects.Where(c => c.isActive && c.isAlive && c.entitySL.name == type).ToArray();
		}

		/// <summary>Level01 with its first wave made of the given creep (in memory only) and the first creep that comes.</summary>
		static BaseEnemyEntity FirstCreep(string enemyType, int count = 5, Action data = null)
		{
			StartTests.Boot();
			LevelSessionTests.HintsSeen();
			// Only the first wave is rewritten. The count sets how many creeps of that type it
			// sends.
			data?.Invoke();
			LevelStatistic level = ProfileManager.Instance.Profile.GetLevelStatistic("Level01", GameModes.Normal);
			level.LevelSL.waves.OrderedWaves[0].enemyType = enemyType;
			level.LevelSL.waves.OrderedWaves[0].count = count;
			LevelManager.Instance.goToSession = true;
			LevelManager.Instance.LoadLevel(level);
			Assert.True(Engine.RunUntil(() => GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Ready, 200), "the level did not load");
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => Creeps(enemyType).Length > 0, 200), "no creep came");
			return Creeps(enemyType)[0];
		}

		[Fact]
		public void ARegeneratorHealsItsAmountOnEachTick()
		{
			BaseEnemyEntity creep = FirstCreep("n_base_creep_mod3");
			// A condition that is never true just runs the full 25 steps.
			Engine.RunUntil(() => false, 25); // the first tick, at full health
			// The creep starts at 10. The hit drops it to 5, and each tick heals 1, giving 6 and
			// then 7.
			Assert.Equal(10, Field(creep, ModifierFieldTypes.Health));
			CreepAbilitiesTests.Hit(creep, -5);
			Assert.Equal(5, Field(creep, ModifierFieldTypes.Health));
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Health) == 6, 25), "no heal");
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Health) == 7, 25), "no second heal");
			Assert.Empty(Errors);
		}

		[Fact]
		public void AnAcceleratorSpeedsTheCreepUpForItsDurationWhenHit()
		{
			BaseEnemyEntity creep = FirstCreep("n_base_creep_mod7");
			Assert.Equal(75, Field(creep, ModifierFieldTypes.Speed));
			CreepAbilitiesTests.Hit(creep, -1);
			// Speed 75 times 1.5 is 112.5, which must fall back to 75 within 25 steps.
			Assert.Equal(75 * 1.5f, Field(creep, ModifierFieldTypes.Speed));
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Speed) == 75, 25), "the speed-up did not end after 1 s");
			CreepAbilitiesTests.Hit(creep, -1);
			Assert.Equal(75 * 1.5f, Field(creep, ModifierFieldTypes.Speed)); // again on the next hit
			Assert.Empty(Errors);
		}

		[Fact]
		public void AnAcceleratorWithACooldownLetsAHitWithinItPassAndSpeedsUpAgainOnTheFirstHitAfterIt()
		{
			// The cooldown is written into the creep's shared setting before the level loads, so
			// the spawned creep is made with it.
			BaseEnemyEntity creep = FirstCreep("n_base_creep_mod7", 5, () =>
				ResourceManager.Instance.Creeps.GetEntityWithName("n_base_creep_mod7").setting.abilities[0].settings.cooldown = 2);
			Engine.RunUntil(() => WavesManager.Instance.GlobalPlayTime > 2.1f, 100);
			CreepAbilitiesTests.Hit(creep, -1);
			Assert.Equal(75 * 1.5f, Field(creep, ModifierFieldTypes.Speed));
			float first = WavesManager.Instance.GlobalPlayTime;
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Speed) == 75, 25), "the speed-up did not end after 1 s");
			CreepAbilitiesTests.Hit(creep, -1);
			// This hit comes less than 2 s after the first speed-up, so the speed stays at 75. The
			// next hit, after first + 2.1, must speed the creep up again.
			Assert.Equal(75, Field(creep, ModifierFieldTypes.Speed)); // within the cooldown
			Engine.RunUntil(() => WavesManager.Instance.GlobalPlayTime > first + 2.1f, 40);
			CreepAbilitiesTests.Hit(creep, -1);
			Assert.Equal(75 * 1.5f, Field(creep, ModifierFieldTypes.Speed));
			Assert.Empty(Errors);
		}

		[Fact]
		public void ASpawnerLetsOutACreepWhenItComesAndOnEachOfItsTicks()
		{
			FirstCreep("n_base_creep_mod4", 1);
			// The small creeps that come (each counted once as it shows; the first ones may reach the finish meanwhile).
			int came = 0;
			BaseEnemyEntity[] last = new BaseEnemyEntity[0];
			// Except compares by reference, so each poll counts only creeps it has not seen
			// before. This keeps the total right when earlier small creeps leave the field.
			Func<int> count = () => { BaseEnemyEntity[] now = Creeps("n_small_creep"); came += now.Except(last).Count(); last = now; return came; };
			Engine.RunUntil(() => count() < 0, 5);
			Assert.Equal(1, came);
			Assert.True(Engine.RunUntil(() => count() == 2, 25), "no creep on the first tick");
			Assert.True(Engine.RunUntil(() => count() == 3, 25), "no creep on the second tick");
			Assert.False(Engine.RunUntil(() => count() > 3, 40), "a creep after the end"); // the end at 3 s takes the third tick's place
			Assert.Empty(Errors);
		}

		[Fact]
		public void ATransporterLetsOutItsCreepsWhenKilled()
		{
			BaseEnemyEntity creep = FirstCreep("n_base_creep_mod6");
			Engine.RunUntil(() => false, 5);
			Assert.Empty(Creeps("n_small_creep"));
			// Hit with -100, the creep dies at once. Within 40 steps, two small creeps are
			// expected to come out.
			CreepAbilitiesTests.Hit(creep, -100);
			Assert.False(creep.isAlive);
			Assert.True(Engine.RunUntil(() => Creeps("n_small_creep").Length == 2, 40), "no creeps came out");
			Assert.Empty(Errors);
		}

		[Fact]
		public void ATeleporterVanishesWhenHitAndShowsAgainFurtherOnItsPath()
		{
			BaseEnemyEntity creep = FirstCreep("n_base_creep_mod5");
			float x = creep.info.transform.position.x;
			CreepAbilitiesTests.Hit(creep, -1);
			Assert.True(Engine.RunUntil(() => !creep.isActive, 5), "the creep did not vanish");
			Assert.True(Engine.RunUntil(() => creep.isActive, 20), "the creep did not show again");
			// The test takes nodes as 70 units apart along x, so 2 nodes is 140, with 1 unit of
			// slack.
			Assert.True(creep.info.transform.position.x >= x + 2 * 70 - 1, "not 2 nodes ahead: " + creep.info.transform.position.x);
			Assert.Empty(Errors);
		}

		/// <summary>The arrow tower's shooter (in memory, before the level's towers are made) with an antistealth of the given range: its tower sees invisible creeps in it.</summary>
		static void Antistealth(float radius)
		{
			AbilitySL antistealth = new AbilitySL();
			antistealth.settings.abilityType = AbilityTypes.Antistealth;
			// The trigger is Immediate, and a duration of -1 is set. The whole abilities array of
			// arrow_shooter is replaced, not appended to.
			antistealth.settings.entityTypeFilter = GameEntityTypes.Tower; // the tower's own ability, not its hits'
			antistealth.settings.trigger = AbilityTriggers.Immediate;
			antistealth.settings.durationSeconds = -1;
			antistealth.settings.radius = radius;
			ResourceManager.Instance.TowerShooters.GetEntityWithName("arrow_shooter").setting.abilities = new[] { antistealth };
		}

		/// <summary>An arrow tower at t_2_0, next to the path's middle.</summary>
		static BaseTowerEntity ArrowTower()
		{
			// The tower is placed through MapManager at runtime, on the tile object found by name.
			return MapManager.Instance.PlaceTower(new Card { Key = Cards.Shoot_tower, EvolLevel = 1 }, GameObject.Find("t_2_0").GetComponent<FieldTileEntity>());
		}

		[Fact]
		public void AnInvisibleCreepIsShotOnlyWhileATowersAntistealthSeesIt()
		{
			BaseEnemyEntity creep = FirstCreep("n_base_creep_mod2", 1);
			Assert.True(creep.enemyBitFlag.IsSet(EnemyBitFlags.Invisible));
			BaseTowerEntity tower = ArrowTower();
			// Over 200 steps the creep must keep its 10 health, and the tower must have no target.
			Assert.False(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Health) < 10, 200), "an invisible creep was shot");
			Assert.Null(tower.shooter.currentEnemyToShoot);
		}

		[Fact]
		public void AnAntistealthTowerShootsAnInvisibleCreepInItsRange()
		{
			// Antistealth runs through the data hook, before the level's towers are made. The
			// radius of 200 is meant to reach the creep's path.
			BaseEnemyEntity creep = FirstCreep("n_base_creep_mod2", 1, () => Antistealth(200));
			ArrowTower();
			Assert.True(Engine.RunUntil(() => creep.enemyBitFlag.IsSet(EnemyBitFlags.Antistealth), 100), "the creep was not seen");
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Health) < 10, 100), "the seen creep was not shot");
			Assert.Empty(Errors);
		}

		[Fact]
		public void AnAntislowerCreepIsNotSlowedByAFrostTowersHits()
		{
			BaseEnemyEntity creep = FirstCreep("n_base_creep_mod8", 1);
			MapManager.Instance.PlaceTower(new Card { Key = Cards.Frost_tower, EvolLevel = 1 }, GameObject.Find("t_2_0").GetComponent<FieldTileEntity>());
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Health) < 10, 200), "no hit");
			// The frost tower's hits land, yet the speed must not drop below 75.
			Assert.False(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Speed) < 75, 20), "the creep was slowed");
			Assert.Empty(Errors);
		}
	}
}
