/*
 * Plays Level01 through MapManager, GameManager and WavesManager to check building and selling
 * towers against gold, a tower shooting a creep and the gold the kill gives, and a won session
 * whose SessionOver transaction puts its reward into the profile. DeckCard takes a card from the
 * profile's deck and Gold re-reads the current modifier, so gold checks compare values read around
 * each action. The last test resets the engine and boots again to check that the win and the
 * silver were kept in the profile.
 */
using System;
using System.Linq;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using com.fenbenix.td.statistics;
using com.fenbenix.td.transaction;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TowerSessionTests : EngineFixture
	{
		static float Gold
		{
			get { return GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue; }
		}

		static Card DeckCard(Cards key)
		{
			// The tower deck is searched before the magic deck, and empty slots are skipped; First
			// throws if the key is in neither.
			return ProfileManager.Instance.Profile.GetCardsInDeck(CardCategories.Tower).Concat(ProfileManager.Instance.Profile.GetCardsInDeck(CardCategories.Magic)).First(c => c != null && c.Key == key);
		}

		static FieldTileEntity Tile(string name)
		{
			return GameObject.Find(name).GetComponent<FieldTileEntity>();
		}

		[Fact]
		public void ATowerFromTheDeckIsBuiltOnAFreeBuildTileForItsPriceAndSoldForHalf()
		{
			LevelSessionTests.LoadL1();
			float gold = Gold;
			BaseTowerEntity tower = MapManager.Instance.PlaceTower(DeckCard(Cards.Shoot_tower), Tile("t_2_0"));
			Assert.NotNull(tower);
			// A Shoot_tower costs 30.
			Assert.Equal(gold - 30, Gold);
			Assert.Same(tower, Tile("t_2_0").occupiedBy);
			Assert.Contains(tower, MapManager.Instance.placedTowers);
			// PlaceTower returns null instead of a tower when the tile is occupied.
			Assert.Null(MapManager.Instance.PlaceTower(DeckCard(Cards.Shoot_tower), Tile("t_2_0"))); // the tile is taken

			// The tower menu's sale refunds the price less "salePercent" (50) and frees the tile.
			GameManager.Instance.SetPlayState(GamePlayStates.SellTower, new EntitySelectedEventArgs(tower));
			// The sale returns 15 of the 30, so the gold is 15 below the start.
			Assert.Equal(gold - 15, Gold);
			Assert.False(Tile("t_2_0").occupied);
			Assert.False(tower.isActive);
			Assert.Equal(1, GameManager.Instance.SessionState.CreateSessionAction().Towers.First(t => t.CardKey == Cards.Shoot_tower).Sales);

			// Not enough gold: 85 buys two more, the third is not built.
			Assert.NotNull(MapManager.Instance.PlaceTower(DeckCard(Cards.Shoot_tower), Tile("t_3_0")));
			Assert.NotNull(MapManager.Instance.PlaceTower(DeckCard(Cards.Shoot_tower), Tile("t_4_0")));
			Assert.Null(MapManager.Instance.PlaceTower(DeckCard(Cards.Shoot_tower), Tile("t_5_0")));
			Assert.Equal(25, Gold);
			Assert.False(Tile("t_5_0").occupied);
		}
	
		[Fact]
		public void APlacedTowerShootsACreepInRangeAndTheKillGivesItsGold()
		{
			LevelSessionTests.LoadL1();
			BaseTowerEntity tower = MapManager.Instance.PlaceTower(DeckCard(Cards.Shoot_tower), Tile("t_2_0"));
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			float gold = Gold;
			// Frames are run until the tower picks a target, with a limit of 400.
			Assert.True(Engine.RunUntil(() => tower.shooter.currentEnemyToShoot != null, 400), "no creep came in range");
			BaseEnemyEntity creep = tower.shooter.currentEnemyToShoot;
			Assert.True(Engine.RunUntil(() => !creep.isAlive, 400), "the creep was not killed");
			Assert.Equal(gold + 2, Gold); // n_small_creep's Gold
			// The creep leaves the field when its death clip ends; the kill is counted.
			Assert.True(Engine.RunUntil(() => !creep.isActive || creep.isAlive, 40));
			Assert.Equal(1, GameManager.Instance.SessionState.CreateSessionAction().Creeps.Single().Kills);
		}
	
		[Fact]
		public void TowersThatKillEveryWaveWinTheLevelAndSessionOverPutsTheRewardInTheProfile()
		{
			LevelStatistic level = LevelSessionTests.LoadL1();
			foreach (string tile in new[] { "t_1_0", "t_2_0", "t_3_0" })
			{
				Assert.NotNull(MapManager.Instance.PlaceTower(DeckCard(Cards.Shoot_tower), Tile(tile)));
			}
			int silver = ProfileManager.Instance.Profile.Silver;
			ITransaction over = null;
			// The handler keeps the SessionOver transaction for the checks after the win.
			ProfileManager.Instance.TransactionDone += t => { if (t.Action.Type == ServerActionTypes.SessionOver) over = t; };
			GameManager.Instance.SetState(GameStates.Start);
			Assert.True(Engine.RunUntil(() => GameManager.Instance.currentGameState == GameStates.Win, 3000), "the level was not won");
			// No creep got through, so the lives are still the level's full health.
			Assert.Equal(level.LevelSL.health, GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Lives).modValue);
			// 100 - 90 + 26 + 12 = 48.
			Assert.Equal(100 - 3 * 30 + 13 * 2 + 3 * 4, Gold); // three towers bought; 13 small and 3 base creeps killed

			// On Win the HUD builds the session's action and sends it to SessionOver.
			Assert.Null(GameManager.Instance.SessionState);
			Assert.True(Engine.RunUntil(() => over != null, 10));
			Assert.Null(over.Error);
			SessionAction action = (SessionAction)over.Action;
			Assert.Equal(GameStates.Win, action.Result);
			Assert.Equal(16, action.Creeps.Sum(k => k.Kills));
			Assert.Equal(3, action.Towers.First(t => t.CardKey == Cards.Shoot_tower).Builds);
			SessionReward reward = ((SessionActionResult)over.GetResult()).Return;
			Assert.Equal(3, reward.Stars); // all 20 lives left; 10 give 2
			Assert.Equal(3, level.Stars);
			Assert.True(reward.TotalSilver > 0);
			Assert.True(ProfileManager.Instance.Profile.Silver >= silver + reward.TotalSilver); // the level's silver, and what achievements give
			silver = ProfileManager.Instance.Profile.Silver;
			Assert.Equal(1, level.Wins);
			Assert.Equal(LevelStatuses.Passed, level.Status);

			// The reset and new boot load the profile again, so the win and the silver read here
			// are the ones that were kept.
			Engine.Reset();
			StartTests.Boot();
			Assert.Equal(1, ProfileManager.Instance.Profile.GetLevelStatistic("Level01", GameModes.Normal).Wins);
			Assert.Equal(silver, ProfileManager.Instance.Profile.Silver);
		}
	}
}
