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
	public class AffectStackingTests : EngineFixture
	{
		static float Speed(GameEntity entity)
		{
			return entity.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
		}

		static BaseTowerEntity Place(Cards key, string tile)
		{
			return MapManager.Instance.PlaceTower(new Card { Key = key, EvolLevel = 1 }, GameObject.Find(tile).GetComponent<FieldTileEntity>());
		}

		[Fact]
		public void AStrongerSlowdownReplacesAWeakerOneAndTheWeakerHitsNeitherStackNorLinger()
		{
			LevelSessionTests.LoadL1();
			WavesManager.Instance.DifficultyCoef = 100; // no creep dies
			Place(Cards.Flare_tower, "t_1_0"); // a zone of -50 % while in its range (x below ~200)
			BaseTowerEntity frost = Place(Cards.Frost_tower, "t_3_0"); // -40 % for 2 s on each hit (x from ~115)
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => WavesManager.Instance.EnemyPool.BusyObjects.Any(c => c.isActive), 400), "no creep came");
			BaseEnemyEntity creep = WavesManager.Instance.EnemyPool.BusyObjects.First(c => c.isActive);
			float speed = Speed(creep);
			Assert.True(Engine.RunUntil(() => Speed(creep) < speed, 100), "the zone did not slow the creep");
			Assert.Equal(speed * 0.5f, Speed(creep), 3);

			// The frost's hits, weaker, are dropped while the zone's slowdown holds: the creep is
			// neither slowed more nor, later, still slowed by what they carried.
			Assert.True(Engine.RunUntil(() => frost.shooter.currentEnemyToShoot == creep, 100), "the frost tower did not aim at the creep");
			float least = speed;
			Assert.True(Engine.RunUntil(() => { least = Math.Min(least, Speed(creep)); return creep.info.transform.position.x > 205; }, 200), "the creep stopped");
			Assert.Equal(speed * 0.5f, least, 3);

			// Out of the zone the frost's next hit slows it by its own 40 %.
			Assert.True(Engine.RunUntil(() => Math.Abs(Speed(creep) - speed * 0.6f) < 0.01f, 30), "the frost's hit did not slow the creep once out of the zone");
			Assert.Empty(Errors);
		}

		static Modifier SpeedBy(float value, bool stackable)
		{
			ModifierField field = new ModifierField();
			field.modType = ModifierFieldTypes.Speed;
			field.modValue = value;
			field.valueType.type = ModifierValueTypes.isRealValue;
			field.applyType = ModifierApplyTypes.Additive;
			field.isStackable = stackable;
			return new Modifier(new[] { field });
		}

		/// <summary>A modifier summed and assigned back, as a component's current one is, keeps its stack: the weaker of two stackable fields waits under the stronger and takes over when it goes.</summary>
		[Fact]
		public void AStackableFieldAddedToASumAssignedBackWaitsUnderTheStrongerOne()
		{
			Modifier speed = SpeedBy(100, false);
			Modifier thirty = SpeedBy(-30, true), ten = SpeedBy(-10, true);

			speed = speed + thirty;
			speed = speed + ten;
			Assert.Equal(70, speed.GetFieldByType(ModifierFieldTypes.Speed).modValue);
			speed = speed - thirty;
			Assert.Equal(90, speed.GetFieldByType(ModifierFieldTypes.Speed).modValue);
			speed = speed - ten;
			Assert.Equal(100, speed.GetFieldByType(ModifierFieldTypes.Speed).modValue);
		}
	}
}
