using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.statistics;
using com.fenbenix.td.transaction;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class LootAndSessionActionsTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		/// <summary>
		/// The session's action as GameManager and SessionHUDController build it: a SessionState for the
		/// level with the deck's cards, ended with the result, prime and lives left.
		/// </summary>
		static SessionAction Session(LevelStatistic level, GameStates result, int life, int prime = 50)
		{
			SessionState state = new SessionState(level, level.LevelSL.gold, level.LevelSL.health,
				Profile.GetCardsInDeck(CardCategories.Tower), Profile.GetCardsInDeck(CardCategories.Magic));
			state.BuildTower(state.CreateSessionAction().Towers[0].CardKey.ToString());
			state.CreepKilled("n_small_creep");
			state.Over(result, prime, life, 0);
			return state.CreateSessionAction();
		}

		static T Answer<T>(ITransaction transaction) where T : ServerActionResult
		{
			Assert.True(transaction.IsDone);
			Assert.Null(transaction.Error);
			return (T)transaction.GetResult();
		}

		static LevelStatistic Story(string key)
		{
			return Profile.GetLevelStatistic(key, GameModes.Normal);
		}

		[Fact]
		public void SessionOverWinsTheFirstLevelPaysAndOpensTheNextAndTheNextStartReadsItBack()
		{
			StartTests.Boot();
			int silver = Profile.Silver, buffer = Profile.BufferCollection.Count;

			SessionActionResult won = Answer<SessionActionResult>(ProfileManager.Instance.SessionOver(Session(Story("L1"), GameStates.Win, 10)));

			Assert.Equal(2, won.Return.Stars);
			Assert.True(won.Return.TotalSilver > 0 && won.Return.TotalExp > 0);
			Assert.True(Profile.Achieves["first_win"].Completed);
			// first_win's reward: 50 silver.
			Assert.Equal(silver + won.Return.TotalSilver + 50, Profile.Silver);
			Assert.Contains(Profile.BufferCollection.Values, c => c.Key == Cards.Shoot_tower);
			Assert.Equal(LevelStatuses.Passed, Story("L1").Status);
			Assert.Equal(LevelStatuses.ForPass, Story("L2").Status);
			Assert.Equal(3, Profile.Grinds.Count);
			Assert.All(Profile.Grinds.Values, g => Assert.NotEmpty(g.LevelSL.waves.OrderedWaves));

			Engine.Reset();
			StartTests.Boot();
			Assert.Equal(silver + won.Return.TotalSilver + 50, Profile.Silver);
			Assert.True(Profile.Achieves["first_win"].Completed);
			Assert.True(Profile.BufferCollection.Count > buffer);
			Assert.Equal(1, Story("L1").Wins);
			Assert.Equal(2, Story("L1").Stars);
			Assert.Equal(LevelStatuses.ForPass, Story("L2").Status);
			Assert.Equal("L1", Profile.ProgressLevel);
			Assert.Equal(3, Profile.Grinds.Count);
			Assert.All(Profile.Grinds.Values, g => Assert.Equal("L2", g.LevelSL.key));
		}

		/// <summary>Wins L1, which opens L2 and the three grinds that L2 brings.</summary>
		static void WinFirstLevel()
		{
			Answer<SessionActionResult>(ProfileManager.Instance.SessionOver(Session(Story("L1"), GameStates.Win, 10)));
		}

		[Fact]
		public void EachModesGrindIsGeneratedFromItsOwnRulesAndClearDeletesTheSavedGrinds()
		{
			StartTests.Boot();
			WinFirstLevel();

			foreach (GameModes mode in new[] { GameModes.RandomEasy, GameModes.RandomMedium, GameModes.RandomHard })
			{
				Assert.Equal(mode, Profile.Grinds[mode].LevelSL.mode);
			}
			Assert.Equal(3, Profile.Grinds.Values.Select(g => g.LevelSL.sceneName).Distinct().Count());
			// random.xml: the hard grind starts with 80 to 100 gold.
			Assert.InRange(Profile.Grinds[GameModes.RandomHard].LevelSL.gold, 80, 100);

			string key = ProfileManager.SNID + GameModes.RandomEasy;
			Assert.True(PlayerPrefs.HasKey(key));
			ProfileStorage.Instance.Clear();
			Assert.False(PlayerPrefs.HasKey(key));
		}

		[Fact]
		public void SessionGrindOverPaysAndRollsLootOnAWinCountsALossAndTheNextStartReadsBothBack()
		{
			StartTests.Boot();
			WinFirstLevel();
			LevelStatistic easy = Profile.Grinds[GameModes.RandomEasy];
			int silver = Profile.Silver;

			SessionActionResult won = Answer<SessionActionResult>(ProfileManager.Instance.SessionOver(Session(easy, GameStates.Win, 5)));

			Assert.True(won.Return.TotalSilver > 0);
			Assert.Equal(silver + won.Return.TotalSilver, Profile.Silver);
			// random.xml: the grinds drop random group 1, whose Shoot_tower always falls.
			Assert.Contains(Profile.Loot.Cards.Values, c => c.Key == Cards.Shoot_tower);
			Assert.Equal(LootTypes.LootGame, Profile.Loot.Type);

			Answer<SessionActionResult>(ProfileManager.Instance.SessionOver(Session(Profile.Grinds[GameModes.RandomEasy], GameStates.Lose, 0)));
			Assert.Equal(1, Profile.Grinds[GameModes.RandomEasy].Loses);

			Engine.Reset();
			StartTests.Boot();
			LevelStatistic read = Profile.Grinds[GameModes.RandomEasy];
			Assert.Equal(silver + won.Return.TotalSilver, Profile.Silver);
			Assert.Contains(Profile.Loot.Cards.Values, c => c.Key == Cards.Shoot_tower);
			Assert.Equal(new[] { 2, 1, 1 }, new[] { read.GamesCount, read.Wins, read.Loses });
			Assert.Equal(GameModes.RandomEasy, read.LevelSL.mode);
		}
	}
}
