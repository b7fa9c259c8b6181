/*
 * Drives the profile's server actions end to end: SessionOver for story levels and grinds, the
 * loot actions (take one, take all, complete), loot rolling, achievements and their forecast. Each
 * test boots the start, builds a finished session through SessionState, and runs the action
 * through ProfileManager. Answer then requires a done, error-free transaction before the profile
 * is checked. Most tests then reset the engine and boot again, so the second set of checks reads
 * what the profile saved rather than what it holds in memory. WinFirstLevel and WinGrindLoot chain
 * wins so that later actions have Boss01, the grinds or a game loot to work on.
 */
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
		static SessionAction Session(LevelStatistic level, GameStates result, int life, int builds = 1, int kills = 1)
		{
			// The state starts from the level's own gold and health and the deck's tower and magic
			// cards, as a real session does.
			SessionState state = new SessionState(level, level.LevelSL.gold, level.LevelSL.health,
				Profile.GetCardsInDeck(CardCategories.Tower), Profile.GetCardsInDeck(CardCategories.Magic));
			// Each build takes the first tower card key of a fresh action; builds: 0 builds
			// nothing, which the no-towers achievement needs.
			for (int i = 0; i < builds; i++) state.BuildTower(state.CreateSessionAction().Towers[0].CardKey.ToString());
			// Each kill is an n_small_creep, so kills: 3 shows up as a session_hunter progress of
			// 3 in the forecast.
			for (int i = 0; i < kills; i++) state.CreepKilled("n_small_creep");
			// The lives left set the stars: here 10 lives give 2 stars, while 20 lives reach the 3
			// stars that three_stars_no_towers asks for.
			state.Over(result, 50, life, 0);
			return state.CreateSessionAction();
		}

		/// <summary>
		/// A transaction that failed or is not yet done stops the test here; a result of another
		/// type than T throws on the cast.
		/// </summary>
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

			// With 10 lives the win is worth 2 stars, checked on the next line and again after the
			// restart.
			SessionActionResult won = Answer<SessionActionResult>(ProfileManager.Instance.SessionOver(Session(Story("Level01"), GameStates.Win, 10)));

			Assert.Equal(2, won.Return.Stars);
			Assert.True(won.Return.TotalSilver > 0 && won.Return.TotalExp > 0);
			Assert.True(Profile.Achieves["first_win"].Completed);
			// first_win's reward: 50 silver.
			Assert.Equal(silver + won.Return.TotalSilver + 50, Profile.Silver);
			Assert.Contains(Profile.BufferCollection.Values, c => c.Key == Cards.Shoot_tower);
			Assert.Equal(LevelStatuses.Passed, Story("Level01").Status);
			Assert.Equal(LevelStatuses.ForPass, Story("Boss01").Status);
			// Winning Level01 brings the three grinds, each already given waves to play.
			Assert.Equal(3, Profile.Grinds.Count);
			Assert.All(Profile.Grinds.Values, g => Assert.NotEmpty(g.LevelSL.waves.OrderedWaves));

			// Reset and Boot stand for a new start, so every check below comes from saved data.
			Engine.Reset();
			StartTests.Boot();
			Assert.Equal(silver + won.Return.TotalSilver + 50, Profile.Silver);
			Assert.True(Profile.Achieves["first_win"].Completed);
			Assert.True(Profile.BufferCollection.Count > buffer);
			Assert.Equal(1, Story("Level01").Wins);
			Assert.Equal(2, Story("Level01").Stars);
			Assert.Equal(LevelStatuses.ForPass, Story("Boss01").Status);
			Assert.Equal("Level01", Profile.ProgressLevel);
			Assert.Equal(3, Profile.Grinds.Count);
			// The grinds are built on the level just opened, Boss01, not on the one won.
			Assert.All(Profile.Grinds.Values, g => Assert.Equal("Boss01", g.LevelSL.key));
		}

		/// <summary>Wins Level01, which opens Boss01 and the three grinds that Boss01 brings.</summary>
		static void WinFirstLevel()
		{
			Answer<SessionActionResult>(ProfileManager.Instance.SessionOver(Session(Story("Level01"), GameStates.Win, 10)));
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
			// Each mode picks its own scene, so the three grinds differ.
			Assert.Equal(3, Profile.Grinds.Values.Select(g => g.LevelSL.sceneName).Distinct().Count());
			// random.xml: the hard grind starts with 80 to 100 gold.
			Assert.InRange(Profile.Grinds[GameModes.RandomHard].LevelSL.gold, 80, 100);

			// Each grind is saved under the player id followed by the mode's name; Clear removes
			// that key.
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

			// A loss on the same grind adds to its Loses without paying anything.
			Answer<SessionActionResult>(ProfileManager.Instance.SessionOver(Session(Profile.Grinds[GameModes.RandomEasy], GameStates.Lose, 0)));
			Assert.Equal(1, Profile.Grinds[GameModes.RandomEasy].Loses);

			Engine.Reset();
			StartTests.Boot();
			LevelStatistic read = Profile.Grinds[GameModes.RandomEasy];
			Assert.Equal(silver + won.Return.TotalSilver, Profile.Silver);
			Assert.Contains(Profile.Loot.Cards.Values, c => c.Key == Cards.Shoot_tower);
			// Games, wins and losses after the restart: the win and the loss above.
			Assert.Equal(new[] { 2, 1, 1 }, new[] { read.GamesCount, read.Wins, read.Loses });
			Assert.Equal(GameModes.RandomEasy, read.LevelSL.mode);
		}

		/// <summary>Wins Level01 and then its easy grind, which rolls the game loot (random group 1).</summary>
		static Loot WinGrindLoot()
		{
			WinFirstLevel();
			Answer<SessionActionResult>(ProfileManager.Instance.SessionOver(Session(Profile.Grinds[GameModes.RandomEasy], GameStates.Win, 5)));
			return Profile.Loot;
		}

		[Fact]
		public void LootTakeCardMovesThePickedCardFromTheLootToTheBufferAndTheNextStartReadsItBack()
		{
			StartTests.Boot();
			Card picked = WinGrindLoot().Cards.Values.First(c => c.Key == Cards.Shoot_tower);
			// The count expected after the picked card leaves the loot.
			int left = Profile.Loot.Cards.Count - 1;

			ReturnActionResult taken = Answer<ReturnActionResult>(ProfileManager.Instance.LootTakeCard(picked.Id, LootTypes.LootGame, false, false));

			// The action returns the card's id in the buffer, under which it is looked up.
			string id = (string)taken.Return;
			Assert.False(Profile.Loot.Cards.ContainsKey(picked.Id));
			Assert.Equal(Cards.Shoot_tower, Profile.BufferCollection[id].Key);

			Engine.Reset();
			StartTests.Boot();
			Assert.Equal(left, Profile.Loot.Cards.Count);
			Assert.False(Profile.Loot.Cards.ContainsKey(picked.Id));
			Assert.Equal(Cards.Shoot_tower, Profile.BufferCollection[id].Key);
		}

		[Fact]
		public void LootTakeAllCollectsEveryCardAndClearsTheLootAndTheNextStartReadsItBack()
		{
			StartTests.Boot();
			Card[] loot = WinGrindLoot().Cards.Values.ToArray();
			int collection = Profile.CurrentCollection.Count;

			// Unlike taking a single card, taking all moves the cards into the current collection,
			// which grows by the loot's size.
			Answer<ReturnActionResult>(ProfileManager.Instance.LootTakeAll(false, false));

			Assert.Null(Profile.Loot);
			Assert.Equal(collection + loot.Length, Profile.CurrentCollection.Count);

			Engine.Reset();
			StartTests.Boot();
			Assert.Null(Profile.Loot);
			Assert.Equal(collection + loot.Length, Profile.CurrentCollection.Count);
		}

		[Fact]
		public void LootCompleteDropsTheLootUncollectedAndTheNextStartReadsItBack()
		{
			StartTests.Boot();
			WinGrindLoot();
			int collection = Profile.CurrentCollection.Count, buffer = Profile.BufferCollection.Count;

			// Completing drops the loot, and neither the collection nor the buffer gains its
			// cards.
			Answer<ReturnActionResult>(ProfileManager.Instance.LootComplete(false, false));

			Assert.Null(Profile.Loot);
			Assert.Equal(collection, Profile.CurrentCollection.Count);
			Assert.Equal(buffer, Profile.BufferCollection.Count);

			Engine.Reset();
			StartTests.Boot();
			Assert.Null(Profile.Loot);
		}

		[Fact]
		public void TheDailyAndPreorderActionsUseTheirOwnLootAndLeaveTheGameLoot()
		{
			StartTests.Boot();
			Loot game = WinGrindLoot();
			int gameCards = game.Cards.Count;
			// A booster rolls group 2, which gives exactly one card, so Single below holds.
			Profile.Daily = ProfileHelper.CreateLoot(2, LootTypes.Booster);
			Profile.Preorder = ProfileHelper.CreateLoot(2, LootTypes.Booster);
			string daily = Profile.Daily.Cards.Keys.Single();

			// In these calls the flags pick the loot: (true, false) acts on Daily and (true, true)
			// on Preorder, while the game loot stays as it was.
			string taken = (string)Answer<ReturnActionResult>(ProfileManager.Instance.LootTakeCard(daily, LootTypes.Booster, true, false)).Return;
			Assert.Empty(Profile.Daily.Cards);
			Assert.True(Profile.BufferCollection.ContainsKey(taken));
			Answer<ReturnActionResult>(ProfileManager.Instance.LootComplete(true, false));
			Assert.Null(Profile.Daily);

			Answer<ReturnActionResult>(ProfileManager.Instance.LootTakeAll(true, true));
			Assert.Null(Profile.Preorder);
			Assert.Equal(gameCards, Profile.Loot.Cards.Count);

			Engine.Reset();
			StartTests.Boot();
			Assert.Null(Profile.Daily);
			Assert.Null(Profile.Preorder);
			Assert.Equal(gameCards, Profile.Loot.Cards.Count);
			Assert.True(Profile.BufferCollection.ContainsKey(taken));
		}

		[Fact]
		public void TakingACardThatIsNotInTheLootOrFromNoLootAnswersAnErrorAndChangesNothing()
		{
			StartTests.Boot();
			int gameCards = WinGrindLoot().Cards.Count, buffer = Profile.BufferCollection.Count;
			Profile.Daily = null; // the first start's daily bonus, taken

			// An id that is not in the game loot answers an error, and the loot keeps every card.
			Assert.NotNull(ProfileManager.Instance.LootTakeCard("no_such_card", LootTypes.LootGame, false, false).Error);
			Assert.Equal(gameCards, Profile.Loot.Cards.Count);

			// With Daily cleared, a booster take answers a ServerActionException with Id 500, even
			// for an id that exists in the game loot.
			ITransaction noDaily = ProfileManager.Instance.LootTakeCard(Profile.Loot.Cards.Keys.First(), LootTypes.Booster, true, false);
			Assert.Equal(500, Assert.IsType<ServerActionException>(noDaily.Error).Id);
			Assert.Equal(500, Assert.IsType<ServerActionException>(ProfileManager.Instance.LootTakeAll(true, false).Error).Id);
			Assert.Equal(gameCards, Profile.Loot.Cards.Count);
			Assert.Equal(buffer, Profile.BufferCollection.Count);
		}

		[Fact]
		public void CreateLootRollsEveryItemOfAnRg1GroupAndOneItemOfAnRg2Group()
		{
			StartTests.Boot();
			Cards[] rg2 = { Cards.Stone_tower, Cards.Frost_tower, Cards.AOE_magic };

			// Fifty rolls give the 50% card and the weighted pick many chances to break a rule.
			for (int i = 0; i < 50; i++)
			{
				// random_groups.xml: group 1 (RG1) has Shoot_tower at 100% and a Normal card at 50%;
				// group 2 (RG2) picks one of three cards by weight.
				Loot independent = ProfileHelper.CreateLoot(1, LootTypes.LootGame);
				Assert.Equal(LootKinds.Light, independent.Kind);
				Assert.Contains(independent.Cards.Values, c => c.Key == Cards.Shoot_tower);
				// Shoot_tower always falls, and the Normal card falls only at times, so the loot
				// holds one or two cards.
				Assert.InRange(independent.Cards.Count, 1, 2);
				Assert.Equal(independent.Cards.Count, independent.Cards.Values.Select(c => c.Key).Distinct().Count());
				// Each loot dictionary key is the card's own Id.
				Assert.All(independent.Cards, pair => Assert.Equal(pair.Key, pair.Value.Id));

				Loot weighted = ProfileHelper.CreateLoot(2, LootTypes.Booster);
				Assert.Contains(Assert.Single(weighted.Cards.Values).Key, rg2);
			}
		}

		[Fact]
		public void ALossCountsTheGameWithoutRewardOrUnlockAndAReplayedWinGivesNoFirstWinRewardsAgain()
		{
			StartTests.Boot();
			int silver = Profile.Silver, buffer = Profile.BufferCollection.Count;

			// A loss returns no reward, pays no silver and leaves Boss01 closed.
			SessionActionResult lost = Answer<SessionActionResult>(ProfileManager.Instance.SessionOver(Session(Story("Level01"), GameStates.Lose, 0)));
			Assert.Null(lost.Return);
			Assert.Equal(silver, Profile.Silver);
			Assert.Equal(LevelStatuses.Closed, Story("Boss01").Status);

			WinFirstLevel();
			int afterFirst = Profile.BufferCollection.Count;
			// Boss01 is set to Passed so the replay can show it does not move a later status back
			// to ForPass.
			Story("Boss01").Status = LevelStatuses.Passed;
			SessionActionResult replay = Answer<SessionActionResult>(ProfileManager.Instance.SessionOver(Session(Story("Level01"), GameStates.Win, 10)));
			// The replayed win adds no card to the buffer.
			Assert.Equal(afterFirst, Profile.BufferCollection.Count);
			Assert.Equal(LevelStatuses.Passed, Story("Boss01").Status);
			// levels.xml: Level01's first-clear bonus of 20 silver is not paid again.
			Assert.True(replay.Return.BaseSilver < 120);

			Engine.Reset();
			StartTests.Boot();
			// Three games in all: the loss, the first win and the replay.
			Assert.Equal(new[] { 3, 2, 1 }, new[] { Story("Level01").GamesCount, Story("Level01").Wins, Story("Level01").Loses });
			Assert.True(Profile.BufferCollection.Count > buffer);
		}

		[Fact]
		public void AWinLevelAchievementNeedsEachOfItsPrerequisitesAndSeesTheSessionsStarsOnAReplay()
		{
			StartTests.Boot();
			Achieve achieve = Profile.Achieves["three_stars_no_towers"];

			// achieves.xml: Level01 won with 3 stars and no tower built.
			Answer<SessionActionResult>(ProfileManager.Instance.SessionOver(Session(Story("Level01"), GameStates.Win, 20, builds: 1)));
			// A tower was built, so the achievement is not met despite 3 stars.
			Assert.False(achieve.Completed);
			Answer<SessionActionResult>(ProfileManager.Instance.SessionOver(Session(Story("Boss01"), GameStates.Win, 20, builds: 0)));
			// The right session on the wrong level does not count.
			Assert.False(achieve.Completed);
			Answer<SessionActionResult>(ProfileManager.Instance.SessionOver(Session(Story("Level01"), GameStates.Win, 10, builds: 0)));
			// Level01 already has 3 stars saved from the first win, yet 10 lives give this session
			// only 2, so the achievement reads the session's stars and not the level's best.
			Assert.False(achieve.Completed);

			Answer<SessionActionResult>(ProfileManager.Instance.SessionOver(Session(Story("Level01"), GameStates.Win, 20, builds: 0)));

			Assert.True(achieve.Completed);
			Engine.Reset();
			StartTests.Boot();
			Assert.True(Profile.Achieves["three_stars_no_towers"].Completed);
		}

		[Fact]
		public void ForecastAchievesPredictsTheLevelsAchievementsWithoutChangingTheProfile()
		{
			StartTests.Boot();

			// The forecast takes a session still in play and reports progress without saving it.
			ForecastAchieveActionResult forecast = Answer<ForecastAchieveActionResult>(
				ProfileManager.Instance.ForecastAchieves(Session(Story("Level01"), GameStates.Play, 10, kills: 3)));

			// achieves.xml: session_hunter, featured on Level01, counts the creeps killed in one session.
			Assert.Equal(3, forecast.Return.Single(a => a.Key == "session_hunter").Progress);
			Assert.Equal(0, Profile.Achieves["session_hunter"].Progress);
			// Boss01 features no achievement that this session moves, so nothing is forecast for
			// it.
			Assert.Empty(Answer<ForecastAchieveActionResult>(ProfileManager.Instance.ForecastAchieves(Session(Story("Boss01"), GameStates.Play, 10, kills: 3))).Return);
		}
	}
}
