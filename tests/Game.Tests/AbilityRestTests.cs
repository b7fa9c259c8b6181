/*
 * Tests the game's creep and spell abilities by loading Level01 and stepping the engine frame by
 * frame. Each test sets up a wave, a tower or a spell, then waits with Engine.RunUntil for a
 * condition within a step limit. It then asserts on the creeps' health and speed fields and on the
 * fixture's Errors. In the creep tests Wave must run first: it rewrites the first wave of the
 * profile's Level01 before loading the level and calling that wave. The first test instead builds
 * an AbilityComponent by hand and steps a single frame.
 */
using System;
using System.Linq;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.logic;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The last creep and spell abilities: RangeBuff (with its Buff), RangeAccelerator, Deminishing (creeps.xml's group "abilities") and the Mine spell.</summary>
	public class AbilityRestTests : EngineFixture
	{
		/// <summary>Level01 with its first wave (in memory only) one creep of the given kind and, spawned with it, one of the included kind; the wave called.</summary>
		static void Wave(string enemyType, string included = null)
		{
			StartTests.Boot();
			LevelSessionTests.HintsSeen();
			LevelStatistic level = ProfileManager.Instance.Profile.GetLevelStatistic("Level01", GameModes.Normal);
			// The first wave is edited in place, so the level loaded below spawns one creep of
			// enemyType and, when included is given, one more of that kind with a spawnTimer of 1.
			Wave wave = level.LevelSL.waves.OrderedWaves[0];
			wave.enemyType = enemyType;
			wave.count = 1;
			if (null != included)
				wave.includedWaves = new[] { new Wave { enemyType = included, count = 1, spawnTimer = 1 } };
			LevelManager.Instance.goToSession = true;
			LevelManager.Instance.LoadLevel(level);
			// Level loading runs over engine steps; 200 is the limit RunUntil waits for the Ready
			// state before the assert fails.
			Assert.True(Engine.RunUntil(() => GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Ready, 200), "the level did not load");
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
		}

		/// <summary>A started ability of 0.01 s in the component's list.</summary>
		static IAbility Started(AbilityComponent component)
		{
			// AddAbility comes before WarmUp and Start, so the component already holds the ability
			// in its list while it runs.
			Ability ability = Ability.CreateAbility(new AbilitySettingsSL { abilityType = AbilityTypes.Buff, trigger = AbilityTriggers.None, durationSeconds = 0.01f });
			component.AddAbility(ability);
			ability.WarmUp();
			ability.Start();
			return ability;
		}

		[Fact]
		public void TheAbilityAfterOneDroppedFromTheListStillUpdatesInThatFrame()
		{
			LevelSessionTests.LoadL1();
			GameManager.Instance.SetState(GameStates.Start);
			Assert.True(Engine.RunUntil(() => GameManager.Instance.currentGameState == GameStates.Play, 100), "no play");
			AbilityComponent component = new GameObject("Abilities").AddComponent<AbilityComponent>();
			IAbility dropped = Started(component), next = Started(component);

			// Deactivating the first ability drops it from the component's list during the next
			// frame. The WaitForPingDown assert then checks that the ability after it was still
			// updated in that same frame, not skipped.
			dropped.Deactivate();
			Engine.Frame();
			Assert.Equal(new[] { next }, component.abilities);
			Assert.True(next.WaitForPingDown, "the next ability's time did not run in that frame");
		}

		[Fact]
		public void ARangeBuffCreepHalvesTheHitsOnTheCreepsNearItNotOnItselfAndNoMoreOnceItDies()
		{
			Wave("n_base_creep_mod9", "n_base_creep");
			// Waits up to 60 steps for the n_base_creep spawned alongside the aura creep to carry
			// a Buff affect.
			Assert.True(Engine.RunUntil(() => CreepAbilities2Tests.Creeps("n_base_creep").Any(c => null != c.GetAffectWithAbilityType(AbilityTypes.Buff)), 60), "the creep near it got no buff");
			BaseEnemyEntity aura = CreepAbilities2Tests.Creeps("n_base_creep_mod9")[0], near = CreepAbilities2Tests.Creeps("n_base_creep")[0];
			// Both creeps start at 10 health: a -4 hit takes the aura creep to 6, while the buffed
			// creep nearby loses only half, 2, and ends at 8.
			CreepAbilitiesTests.Hit(aura, -4);
			CreepAbilitiesTests.Hit(near, -4);
			Assert.Equal(10 - 4, Field(aura, ModifierFieldTypes.Health));
			Assert.Equal(10 - 2, Field(near, ModifierFieldTypes.Health)); // 50 % less

			// A -10 hit kills the aura creep; once its buff is gone from the other creep, a -4 hit
			// costs the full 4, taking it from 8 to 4.
			CreepAbilitiesTests.Hit(aura, -10);
			Assert.True(Engine.RunUntil(() => null == near.GetAffectWithAbilityType(AbilityTypes.Buff), 20), "the buff outlived its aura");
			CreepAbilitiesTests.Hit(near, -4);
			Assert.Equal(8 - 4, Field(near, ModifierFieldTypes.Health));
			Assert.Empty(Errors);
		}

		[Fact]
		public void ARangeAcceleratorCreepSpeedsUpItselfAndTheCreepsNearItUntilItDies()
		{
			// n_base_creep_mod12's speed may go up to 150 (a creep at its maxValue keeps its base).
			Wave("n_base_creep_mod10", "n_base_creep_mod12");
			// 75 times 1.5 is 112.5, the sped-up value that both the nearby creep and the aura
			// creep itself must reach.
			Assert.True(Engine.RunUntil(() => CreepAbilities2Tests.Creeps("n_base_creep_mod12").Any(c => Field(c, ModifierFieldTypes.Speed) == 75 * 1.5f), 60), "the creep near it was not sped up");
			BaseEnemyEntity aura = CreepAbilities2Tests.Creeps("n_base_creep_mod10")[0], near = CreepAbilities2Tests.Creeps("n_base_creep_mod12")[0];
			Assert.Equal(75 * 1.5f, Field(aura, ModifierFieldTypes.Speed));

			CreepAbilitiesTests.Hit(aura, -10);
			// After the aura creep dies, the speed must fall back to the base 75 and stay there.
			// RunUntil with a condition that is always false just runs 20 more steps before the
			// speed is checked again.
			Assert.True(Engine.RunUntil(() => Field(near, ModifierFieldTypes.Speed) == 75, 20), "the speed-up outlived its aura");
			Engine.RunUntil(() => false, 20);
			Assert.Equal(75, Field(near, ModifierFieldTypes.Speed));
			Assert.Empty(Errors);
		}

		static AbilityDeminishing Deminishing(BaseEnemyEntity creep)
		{
			// Looks through every affect on the creep for an ability component holding a
			// Deminishing ability and returns the first one, or null when there is none.
			return creep.Affects.Select(a => a.abilityComponent.GetAnyAbilityWithType(AbilityTypes.Deminishing)).OfType<AbilityDeminishing>().FirstOrDefault();
		}

		[Fact]
		public void ADeminishingCreepSetsItsBlockOnStunsOnItsSecondStunAndLiftsItAfterItsTimeout()
		{
			Wave("n_base_creep_mod11");
			WavesManager.Instance.DifficultyCoef = 10;
			// A level-1 Stun tower on tile t_1_0 supplies the stuns that the checks below count.
			MapManager.Instance.PlaceTower(new Card { Key = Cards.Stun_tower, EvolLevel = 1 }, GameObject.Find("t_1_0").GetComponent<FieldTileEntity>());
			Assert.True(Engine.RunUntil(() => CreepAbilities2Tests.Creeps("n_base_creep_mod11").Length > 0, 60), "no creep came");
			BaseEnemyEntity creep = CreepAbilities2Tests.Creeps("n_base_creep_mod11")[0];
			AbilityDeminishing deminishing = Deminishing(creep);
			Assert.Equal(AbilityTypes.Unknown, deminishing.blockAbilitiesOnApply); // blocks nothing

			// The tower stuns it every 2 s: the first stun is counted, the second sets the block.
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Speed) == 0, 60), "no stun");
			// After the first stun, seen as speed 0, the block is still unset; it may only become
			// Stun at the second stun.
			Assert.Equal(AbilityTypes.Unknown, deminishing.blockAbilitiesOnApply);
			Assert.True(Engine.RunUntil(() => deminishing.blockAbilitiesOnApply == AbilityTypes.Stun, 60), "no block at the second stun");
			Assert.True(Field(creep, ModifierFieldTypes.Speed) == 0);
			// The block lifts 3 s (tickSize) later.
			Assert.False(Engine.RunUntil(() => deminishing.blockAbilitiesOnApply != AbilityTypes.Stun, 55), "the block lifted early");
			// The 55 steps without a lift, followed by up to 10 steps with one, bracket the 3 s
			// timeout.
			Assert.True(Engine.RunUntil(() => deminishing.blockAbilitiesOnApply == 0, 10), "the block did not lift");
			Assert.Empty(Errors);
		}

		[Fact]
		public void AMineCastAtAPathTileBlowsUpUnderTheFirstCreepThatStepsOnItAndSplashesTheOnesNearIt()
		{
			DeckBarTests.LoadL1WithSpell(Cards.Mine_magic);
			DeckBarTests.Play();
			SessionDeckUIPanelController spells = DeckBarTests.Bar(CardCategories.Magic);

			MapWaypointEntity tile = GameObject.Find("t_2_1").GetComponent<MapWaypointEntity>();
			// The Mine card is chosen in the Magic deck bar and then path tile t_2_1 is clicked,
			// which puts the game into the ApplyMagic play state.
			UICamera.Click(spells.DeckCards.First(c => c.cardItem.Key == Cards.Mine_magic).gameObject);
			UICamera.Click(tile.gameObject);
			Assert.Equal(GamePlayStates.ApplyMagic, GameManager.Instance.currentPlayState);
			Assert.True(Engine.RunUntil(() => tile.Affects.Any(a => a.abilityComponent.HasAbilityWithType(AbilityTypes.Mine)), 20), "no mine on the tile");

			// The wave's creeps, a second apart; the first to come within its reach takes its 6.
			WavesManager.Instance.DifficultyCoef = 3;
			WavesManager.Instance.CallNextWave();
			// Live creeps are sorted by x, largest first, so index 0 is the creep with the largest
			// x and index 1 the one behind it.
			Func<BaseEnemyEntity[]> creeps = () => WavesManager.Instance.EnemyPool.BusyObjects.Where(c => c.isActive && c.isAlive).OrderByDescending(c => c.info.transform.position.x).ToArray();
			// The first creep to drop below its starting 12 health is the one the mine hit. It
			// must have lost exactly 6, ending at 6, within 50 of the tile's x of 140.
			Assert.True(Engine.RunUntil(() => creeps().Any(c => Field(c, ModifierFieldTypes.Health) < 12), 200), "the mine did not go off");
			BaseEnemyEntity[] hit = creeps();
			Assert.Equal(12 - 6, Field(hit[0], ModifierFieldTypes.Health));
			Assert.InRange(hit[0].info.transform.position.x, 140 - 50, 140 + 50);
			Assert.True(Engine.RunUntil(() => Field(hit[1], ModifierFieldTypes.Health) < 12, 20), "no splash on the creep behind"); // 80 behind
			// No active affect may remain on the tile, so the mine is spent after one blast.
			Assert.DoesNotContain(tile.Affects, a => a.isActive);

			// Spent: the next creeps walk over the tile unhurt.
			Assert.True(Engine.RunUntil(() => creeps().Any(c => !hit.Contains(c) && c.info.transform.position.x > 140 + 50), 100), "no later creep passed the tile");
			Assert.All(creeps().Where(c => !hit.Contains(c)), c => Assert.Equal(12, Field(c, ModifierFieldTypes.Health)));
			Assert.Empty(Errors);
		}
	}
}
