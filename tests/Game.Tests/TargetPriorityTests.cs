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
	public class TargetPriorityTests : EngineFixture
	{
		static BaseEnemyEntity[] Creeps
		{
			get { return WavesManager.Instance.EnemyPool.BusyObjects.Where(c => c.isActive && c.isAlive).ToArray(); }
		}

		static int NodesLeft(BaseEnemyEntity creep)
		{
			return ((MoveByPathComponent)creep.moveComponent).NodesCountToCheckpoint();
		}

		static BaseTowerEntity Place(Cards key, string tile)
		{
			return MapManager.Instance.PlaceTower(new Card { Key = key, EvolLevel = 1 }, GameObject.Find(tile).GetComponent<FieldTileEntity>());
		}

		/// <summary>
		/// The prime treasure as its prefab would make it (no code of the first commit spawns one):
		/// its modifier and path-walking components and the entity.
		/// </summary>
		static PrimeEntity Prime()
		{
			var go = new GameObject("Prime");
			go.SetActive(false);
			go.AddComponent<ModifierComponent>();
			go.AddComponent<MoveByPathComponent>();
			PrimeEntity prime = go.AddComponent<PrimeEntity>();
			go.SetActive(true);
			prime.WarmUp();
			return prime;
		}

		[Fact]
		public void ATowerKeepsTheCreepFarthestAlongThePathAndWhenItLeavesTakesTheNextAPrimeCarrierFirst()
		{
			LevelSessionTests.LoadL1();
			WavesManager.Instance.DifficultyCoef = 100; // no creep dies
			BaseShooter shooter = Place(Cards.Shoot_tower, "t_2_0").shooter;
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave(); // five small creeps, 90 apart
			Assert.True(Engine.RunUntil(() => shooter.currentEnemyToShoot != null, 400), "no creep came in range");
			BaseEnemyEntity first = shooter.currentEnemyToShoot;
			Assert.True(Engine.RunUntil(() => shooter.enemiesToShoot.Count == 3, 100), "three creeps were not in range");
			BaseEnemyEntity[] inRange = shooter.enemiesToShoot.ToArray();
			Assert.Same(first, inRange[0]); // ordered by path progress
			Assert.Same(first, shooter.currentEnemyToShoot);

			// The last of the three picks up a prime: the target is kept while it stays in range.
			Assert.True(Prime().CaptureByOwner(inRange[2]));
			Assert.True(inRange[2].isCarryingPrime);
			Engine.RunUntil(() => false, 5);
			Assert.Same(first, shooter.currentEnemyToShoot);

			// It leaves the range: the prime carrier comes before the creep farther along.
			Assert.True(Engine.RunUntil(() => !shooter.enemiesToShoot.Contains(first), 100), "the target did not leave the range");
			Engine.Frame();
			Assert.Same(inRange[2], shooter.currentEnemyToShoot);
			Assert.Same(inRange[2], shooter.enemiesToShoot[0]);
			Assert.Same(inRange[1], shooter.enemiesToShoot[1]);
			Assert.Empty(Errors);
		}

		[Fact]
		public void AtEqualPathProgressTheWeakerCreepIsShotAndAHigherPriorityCreepTakesTheTargetAtOnce()
		{
			StartTests.Boot();
			LevelSessionTests.HintsSeen();
			LevelStatistic level = ProfileManager.Instance.Profile.GetLevelStatistic("Level01", GameModes.Normal);
			level.LevelSL.waves.OrderedWaves[0].spawnTimer = 0.5f; // 45 apart: two creeps between the same nodes
			level.LevelSL.waves.OrderedWaves[1].enemyType = "n_base_creep_mod1"; // AttackPriority 1
			LevelManager.Instance.goToSession = true;
			LevelManager.Instance.LoadLevel(level);
			Assert.True(Engine.RunUntil(() => GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Ready, 200), "the level did not load");
			WavesManager.Instance.DifficultyCoef = 100;
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => Creeps.Length == 1, 400), "no creep came");
			BaseEnemyEntity ahead = Creeps[0];
			WavesManager.Instance.DifficultyCoef = 50; // the next creeps have half the health
			Assert.True(Engine.RunUntil(() => Creeps.Length == 2, 40), "no second creep came");
			BaseEnemyEntity behind = Creeps.First(c => c != ahead);

			// A tower built when both are in its range, between the same two nodes, shoots the
			// weaker one, though the other is farther.
			Assert.True(Engine.RunUntil(() => behind.info.transform.position.x > 20 && NodesLeft(ahead) == NodesLeft(behind), 100), "the creeps were not between the same nodes");
			BaseShooter shooter = Place(Cards.Shoot_tower, "t_2_0").shooter;
			Assert.True(Engine.RunUntil(() => shooter.currentEnemyToShoot != null, 5), "no target");
			Assert.Same(behind, shooter.currentEnemyToShoot);
			Assert.Contains(ahead, shooter.enemiesToShoot);

			// A creep of the next wave (AttackPriority 1) takes the target as it enters the range.
			WavesManager.Instance.CallNextWave();
			Func<BaseEnemyEntity> priority = () => shooter.enemiesToShoot.FirstOrDefault(c => c.attackPriority == 1);
			Assert.True(Engine.RunUntil(() => priority() != null, 200), "no creep of priority 1 came in range");
			Assert.Same(priority(), shooter.currentEnemyToShoot);
			Assert.Same(priority(), shooter.enemiesToShoot[0]);
			Engine.RunUntil(() => false, 20);
			Assert.Equal(1, shooter.currentEnemyToShoot.attackPriority);
			Assert.Empty(Errors);
		}
	}
}
