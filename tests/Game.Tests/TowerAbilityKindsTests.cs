using System;
using System.Linq;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TowerAbilityKindsTests : EngineFixture
	{
		static float Health(GameEntity entity)
		{
			return Field(entity, ModifierFieldTypes.Health);
		}

		static BaseTowerEntity Place(Cards key, string tile)
		{
			return MapManager.Instance.PlaceTower(new Card { Key = key, EvolLevel = 1 }, GameObject.Find(tile).GetComponent<FieldTileEntity>());
		}

		/// <summary>The settings of the first ability of a tower shooter in the loaded data.</summary>
		static AbilitySettingsSL ShooterAbility(string shooter)
		{
			return ResourceManager.Instance.TowerShooters.GetEntityWithName(shooter).setting.abilities[0].settings;
		}

		/// <summary>The wave called; the first creep the tower aims at.</summary>
		static BaseEnemyEntity FirstTarget(BaseTowerEntity tower)
		{
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => tower.shooter.currentEnemyToShoot != null, 400), "no creep came in range");
			return tower.shooter.currentEnemyToShoot;
		}

		/// <summary>The creep's health after the next hit it takes (within 3 s).</summary>
		static float NextHit(BaseEnemyEntity creep)
		{
			float health = Health(creep);
			Assert.True(Engine.RunUntil(() => Health(creep) != health, 60), "no hit");
			return Health(creep);
		}

		[Fact]
		public void ACriticalHitMultipliesTheHitByItsPercentOnItsChanceAndNeverWithChanceZero()
		{
			LevelSessionTests.LoadL1();
			WavesManager.Instance.DifficultyCoef = 10;
			BaseEnemyEntity creep = FirstTarget(Place(Cards.Crit_tower, "t_2_0"));
			float health = Health(creep);
			Assert.Equal(health - 4, NextHit(creep)); // chance 1: every hit is 200 % of its 2
			Assert.Equal(health - 8, NextHit(creep));
			Assert.Empty(Errors);

			Engine.Reset();
			LevelSessionTests.LoadL1();
			WavesManager.Instance.DifficultyCoef = 10;
			ShooterAbility("crit_shooter").chance = 0;
			creep = FirstTarget(Place(Cards.Crit_tower, "t_2_0"));
			health = Health(creep);
			Assert.Equal(health - 2, NextHit(creep));
			Assert.Equal(health - 4, NextHit(creep));
		}

		[Fact]
		public void ADebuffedCreepTakesItsPercentMoreFromEveryHitUntilTheDebuffEnds()
		{
			LevelSessionTests.LoadL1();
			WavesManager.Instance.DifficultyCoef = 10;
			BaseTowerEntity curse = Place(Cards.Curse_tower, "t_1_0");
			BaseEnemyEntity creep = FirstTarget(curse);
			float health = Health(creep);
			Assert.Equal(health - 2, NextHit(creep)); // its own hit of 1, 100 % more

			// The curse sold, an arrow tower's hits of 4 are doubled for the rest of the 1 s.
			GameManager.Instance.SetPlayState(GamePlayStates.SellTower, new EntitySelectedEventArgs(curse));
			Place(Cards.Shoot_tower, "t_1_2");
			health = Health(creep);
			Assert.Equal(health - 8, NextHit(creep));
			Engine.RunUntil(() => false, 20);
			health = Health(creep);
			Assert.Equal(health - 4, NextHit(creep));
			Assert.Empty(Errors);
		}

		[Fact]
		public void ABoosterTowerAddsItsModifierToTheTowersOnTheTilesInItsRangeItselfToo()
		{
			LevelSessionTests.LoadL1();
			BaseTowerEntity near = Place(Cards.Shoot_tower, "t_1_0");
			BaseTowerEntity booster = Place(Cards.Buff_tower, "t_2_0");
			Engine.RunUntil(() => false, 5);
			Assert.Equal(-4 - 2, Health(near.shooter)); // 70 away, in its FireRange of 150
			Assert.Equal(-1 - 2, Health(booster.shooter));
			Assert.Null(GameObject.Find("t_5_0").GetComponent<FieldTileEntity>().BoosterModifier); // 210 away
			// A tower built later on a boosted tile gets the boost too; selling the booster takes it away.
			BaseTowerEntity later = Place(Cards.Shoot_tower, "t_2_2");
			Assert.Equal(-4 - 2, Health(later.shooter));
			GameManager.Instance.SetPlayState(GamePlayStates.SellTower, new EntitySelectedEventArgs(booster));
			Engine.RunUntil(() => false, 5);
			Assert.Equal(-4, Health(near.shooter));
			Assert.Equal(-4, Health(later.shooter));
			Assert.Empty(Errors);
		}

		[Fact]
		public void ABeamDamagesItsTargetOnEachTickMoreByItsPercentUntilTheTowerAimsElsewhere()
		{
			LevelSessionTests.LoadL1();
			WavesManager.Instance.DifficultyCoef = 10;
			BaseTowerEntity tower = Place(Cards.Assault_tower, "t_1_0");
			BaseEnemyEntity creep = FirstTarget(tower);
			float health = Health(creep);
			Assert.Equal(health - 2, NextHit(creep)); // the hit (one in 5 s)
			// Every 0.5 s a tick of the hit's 2 and 50 % of it more for each tick before.
			Assert.Equal(health - 2 - 2, NextHit(creep));
			Assert.Equal(health - 4 - 3, NextHit(creep));
			Assert.Equal(health - 7 - 4, NextHit(creep));
			// The tower aims at a creep nearer to it: the beam on this one ends.
			Assert.True(Engine.RunUntil(() => tower.shooter.currentEnemyToShoot != creep, 40), "the tower kept its target");
			Engine.RunUntil(() => false, 20);
			Assert.Equal(health - 11, Health(creep));
			Assert.DoesNotContain(creep.Affects, a => a.isActive && a.abilityComponent.HasAbilityWithType(AbilityTypes.Beam));
			Assert.Empty(Errors);
		}

		[Fact]
		public void ASecondStunOnAStunnedCreepProlongsItAndEveryLaterHitStunsAgain()
		{
			LevelSessionTests.LoadL1();
			WavesManager.Instance.DifficultyCoef = 10;
			BaseEnemyEntity creep = FirstTarget(Place(Cards.Stun_tower, "t_1_0"));
			float speed = Field(creep, ModifierFieldTypes.Speed);
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Speed) == 0, 60), "the creep was not stunned");
			Engine.RunUntil(() => false, 6);

			// A second tower's stun 0.3 s into the first restarts its 1 s; the speed saved is not 0.
			Place(Cards.Stun_tower, "t_1_2");
			int stopped = 0;
			Assert.True(Engine.RunUntil(() => { stopped++; return Field(creep, ModifierFieldTypes.Speed) == speed; }, 60), "the creep stayed stopped");
			Assert.True(stopped > 20 - 6, "the second stun did not prolong the first");

			// Each tower's next hit, 2 s after its first, stuns the creep again.
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Speed) == 0, 30), "a later hit did not stun");
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Speed) == speed, 60), "the creep stayed stopped");
			Assert.Empty(Errors);
		}

		[Fact]
		public void ASecondDotOnADottedCreepRestartsItsTicksInsteadOfAddingToThem()
		{
			LevelSessionTests.LoadL1();
			WavesManager.Instance.DifficultyCoef = 10;
			BaseTowerEntity first = Place(Cards.Poison_tower, "t_1_0");
			BaseEnemyEntity creep = FirstTarget(first);
			Assert.True(Engine.RunUntil(() => Health(creep) < 40, 60), "no hit");
			Engine.RunUntil(() => false, 15); // 0.75 s: the first tick of 1 came

			// A second tower's dot 0.75 s into the first: its hit of 1 restarts the dot (not a
			// second one); both towers are then sold.
			BaseTowerEntity second = Place(Cards.Poison_tower, "t_1_2");
			float health = Health(creep);
			Assert.True(Engine.RunUntil(() => Health(creep) < health, 4), "no hit");
			Assert.Equal(health - 1, Health(creep));
			foreach (BaseTowerEntity tower in new[] { first, second })
				GameManager.Instance.SetPlayState(GamePlayStates.SellTower, new EntitySelectedEventArgs(tower));
			// The restarted dot's 3 other ticks of 1 in the 2 s from the second hit, then none.
			health = Health(creep);
			Engine.RunUntil(() => false, 45);
			Assert.True(creep.isAlive && creep.isActive);
			Assert.Equal(health - 3, Health(creep));
			Assert.Empty(Errors);
		}
	}
}
