/*
 * Loads Level01 with its first waves rewritten in memory and damages creeps directly: Hit builds a
 * Health modifier and applies it through the game's affect pool, so the abilities on the creep
 * react as they would to a bullet. The tests read creep health and the game's Gold modifier field
 * to check the shield, healer and kill-bonus rules. CreepAbilities2Tests reuses Hit.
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
	public class CreepAbilitiesTests : EngineFixture
	{
		/// <summary>Level01 with its first wave made of the given creep (in memory only) and the first creep that comes.</summary>
		static BaseEnemyEntity FirstCreep(params string[] enemyTypes)
		{
			StartTests.Boot();
			LevelSessionTests.HintsSeen();
			LevelStatistic level = ProfileManager.Instance.Profile.GetLevelStatistic("Level01", GameModes.Normal);
			// Wave i gets enemyTypes[i]. Giving more types than the level has waves would index
			// past OrderedWaves.
			for (int i = 0; i < enemyTypes.Length; i++)
				level.LevelSL.waves.OrderedWaves[i].enemyType = enemyTypes[i];
			LevelManager.Instance.goToSession = true;
			LevelManager.Instance.LoadLevel(level);
			Assert.True(Engine.RunUntil(() => GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Ready, 200), "the level did not load");
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			// Takes any active, live creep, whatever its type.
			Func<BaseEnemyEntity> first = () => WavesManager.Instance.EnemyPool.BusyObjects.FirstOrDefault(c => c.isActive && c.isAlive);
			Assert.True(Engine.RunUntil(() => first() != null, 200), "no creep came");
			return first();
		}

		static float Gold
		{
			// Reads the Gold field of the game's current modifier as the player's gold.
			get { return GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue; }
		}

		internal static void Hit(BaseEnemyEntity creep, float health)
		{
			// One Health field, additive and real-valued, with its default equal to the amount, so
			// a negative value is damage.
			Modifier hit = new Modifier();
			ModifierField field = new ModifierField();
			field.modType = ModifierFieldTypes.Health;
			field.modValue = health;
			field.defaultValue = health;
			field.valueType.type = ModifierValueTypes.isRealValue;
			field.applyType = ModifierApplyTypes.Additive;
			hit.AddField(field);
			// As a bullet hits: an affect from the pool, reworked by the abilities on the creep.
			Affect affect = GameManager.Instance.affectsPool.GetFreeObject();
			affect.InitializeAffect(hit, null, 1);
			affect.Activate();
			// The creep is passed as both target and source.
			affect.ApplyToEntityBy(creep, creep);
		}

		[Fact]
		public void AShieldSoaksHitsUntilItsPoolIsUsedUpThenPassesTheRest()
		{
			BaseEnemyEntity creep = FirstCreep("n_large_creep");
			Hit(creep, -2);
			Assert.Equal(10, Field(creep, ModifierFieldTypes.Health)); // pool 3 → 1
			Hit(creep, -2);
			Assert.Equal(9, Field(creep, ModifierFieldTypes.Health)); // pool 1 → -1, the -1 passes
			Hit(creep, -2);
			Assert.Equal(7, Field(creep, ModifierFieldTypes.Health)); // the shield is gone
		}

		[Fact]
		public void AHealerHealsItselfWhenHurtByAPercentOfItsHealthOnEachTickUpToFull()
		{
			BaseEnemyEntity creep = FirstCreep("n_large_creep_mod1");
			Engine.RunUntil(() => false, 5);
			Assert.Equal(10, Field(creep, ModifierFieldTypes.Health)); // full health: no heal
			Hit(creep, -5);
			Assert.Equal(5, Field(creep, ModifierFieldTypes.Health));
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Health) == 7, 25), "no heal"); // a tick a second: 20 % of 10
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Health) == 10, 45), "no second heal"); // 9, then 11 held at 10
			Engine.RunUntil(() => false, 25);
			Assert.Equal(10, Field(creep, ModifierFieldTypes.Health));
		}
	
		[Fact]
		public void AKillGivesThePrimeBonusOfTheTalentOnlyWhenTheCreepsGoldHasANotification()
		{
			BaseEnemyEntity creep = FirstCreep("n_large_creep", "n_large_creep_mod1");
			// The second wave's creep without its gold's notification (in memory only).
			ResourceManager.Instance.Creeps.gameEntities.First(c => c.name == "n_large_creep_mod1").setting.modifier.fields.First(f => f.modType == ModifierFieldTypes.Gold).notification = null;
			ProfileManager.Instance.Profile.Talents["4"].Level = 1; // IncreaseKillBonusMoney: 50 % of the kill's gold
			float gold = Gold;
			Hit(creep, -100);
			Assert.False(creep.isAlive);
			// The creep's gold is 6, and the talent adds half of that, 3.
			Assert.Equal(gold + 6 + 3, Gold); // the gold field has a notification

			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => WavesManager.Instance.EnemyPool.BusyObjects.Any(c => c.isActive && c.isAlive && c.entitySL.name == "n_large_creep_mod1"), 200), "no creep of the second wave");
			creep = WavesManager.Instance.EnemyPool.BusyObjects.First(c => c.isActive && c.isAlive && c.entitySL.name == "n_large_creep_mod1");
			gold = Gold;
			Hit(creep, -100);
			// Only the 6 Gold of the kill is added.
			Assert.Equal(gold + 6, Gold); // no notification: no bonus
		}
	}
}
