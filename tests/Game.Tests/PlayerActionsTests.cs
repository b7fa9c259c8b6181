/*
 * Runs the player's server actions through ProfileManager after a real boot and checks both their
 * answers and what the profile keeps. Answer asserts that a job is already done and error free,
 * then casts its result. Every action called through it must therefore finish within the call that
 * starts it. Restart resets the engine and boots again, which is how a test shows a change was
 * saved and not only held in memory. Type drives the login dialog with key events, and the dialog
 * then checks the name with the server after its typing delay.
 */
using System.Linq;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.resource;
using com.fenbenix.td.transaction;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The player's jobs (login, ping, server check, ban, name, profile reset and load,
	/// localization) and the other flag jobs (leaderboard, tutorial steps, panel entries), run
	/// through ProfileManager after the real start.
	/// </summary>
	public class PlayerActionsTests : EngineFixture
	{
		/// <summary>
		/// The profile is read through the current ProfileManager on each access, so it follows the
		/// new instance after a restart.
		/// </summary>
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		/// <summary>
		/// The answer of a job that must succeed, as its result type.
		/// </summary>
		static T Answer<T>(ITransaction transaction) where T : class
		{
			// No frames are pumped here, so a transaction still running fails this assertion
			// instead of being waited for.
			Assert.True(transaction.IsDone);
			Assert.Null(transaction.Error);
			// IsType requires the exact type, so a subclass of T would fail.
			return Assert.IsType<T>(transaction.GetResult());
		}

		static void Restart()
		{
			Engine.Reset();
			StartTests.Boot();
		}

		[Fact]
		public void DoLoginOpensANewSessionForThePlayer()
		{
			StartTests.Boot();
			string before = ProfileManager.SessionKey;

			// Logging in with another social id gives a new session key and switches SNID, and
			// ProfileStorage is set up afterwards.
			ReturnActionResult login = Answer<ReturnActionResult>(ProfileManager.Instance.DoLogin(LoginTypes.Editor, "player2", "token"));

			Assert.Equal(ServerActionTypes.Login, login.Type);
			Assert.NotEqual(before, login.Return);
			Assert.Equal(login.Return, ProfileManager.SessionKey);
			Assert.Equal("player2", ProfileManager.SNID);
			Assert.NotNull(ProfileStorage.Instance);
		}

		[Fact]
		public void ReloginOpensANewSessionForTheSamePlayer()
		{
			StartTests.Boot();
			string before = ProfileManager.SessionKey;
			string snid = ProfileManager.SNID;

			ReturnActionResult login = Answer<ReturnActionResult>(ProfileManager.Instance.Relogin());

			Assert.NotEqual(before, login.Return);
			Assert.Equal(login.Return, ProfileManager.SessionKey);
			Assert.Equal(snid, ProfileManager.SNID);
		}

		[Fact]
		public void DoPingAnswersAPing()
		{
			StartTests.Boot();

			Assert.Equal(ServerActionTypes.Ping, Answer<ReturnActionResult>(ProfileManager.Instance.DoPing()).Type);
		}

		[Fact]
		public void CheckServerAnswersOkAndRetriesForeverWhenAsked()
		{
			StartTests.Boot();

			Assert.Equal("Ok", Answer<ReturnActionResult>(ProfileManager.Instance.CheckServer(false)).Return);
			// With true, the transaction is built never to give up, with MaxFailedAttempts at
			// int.MaxValue. It is only built, not run.
			Assert.Equal(int.MaxValue, ProfileManager.Instance.CheckServer(true).MaxFailedAttempts);
		}

		[Fact]
		public void DoBanAnswersWithoutChangingTheProfile()
		{
			StartTests.Boot();
			int silver = Profile.Silver;

			Assert.Equal(ServerActionTypes.AutoBan, Answer<ReturnActionResult>(ProfileManager.Instance.DoBan("speed hack")).Type);
			Assert.Equal(silver, Profile.Silver);
		}

		[Fact]
		public void CheckPlayerNameAcceptsTheName()
		{
			StartTests.Boot();

			// An empty Return is the answer for an accepted name.
			Assert.Equal(string.Empty, Answer<ReturnActionResult>(ProfileManager.Instance.CheckPlayerName("Hero")).Return);
		}

		[Fact]
		public void LoadLocalizationAnswersTheLanguagesTexts()
		{
			StartTests.Boot();

			LocalizationSL english = Answer<LocalizationSL>(ProfileManager.Instance.LoadLocalization("English"));
			Assert.Contains(english.data, i => i.key == "#LOGIN_ACCEPTED" && i.translation == "Accepted");
			// An unknown language answers with no texts. The ?? turns a null array into an empty
			// one, so either answer passes.
			Assert.Empty(Answer<LocalizationSL>(ProfileManager.Instance.LoadLocalization("Klingon")).data ?? new LocalizationItemSL[0]);
		}

		[Fact]
		public void GetLeaderboardListsTheLocalPlayerFirst()
		{
			StartTests.Boot();

			PlayerScorePosition[] board = Answer<LeaderboardActionResult>(ProfileManager.Instance.GetLeaderboard()).Return;

			PlayerScorePosition me = Assert.Single(board);
			Assert.Equal(1, me.position);
			Assert.Equal(Profile.Name, me.name);
			Assert.Equal(Profile.Score, me.score);
		}

		[Fact]
		public void LoadProfileReadsTheSavedProfileAgain()
		{
			StartTests.Boot();
			Profile.Silver = 1234;
			// The quotes and the backslash check that the name comes back unchanged through saving
			// and loading.
			Profile.Name = "Jo \"Ace\" C:\\x";
			ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
			// The in-memory profile is emptied so that LoadProfile must read the saved one back.
			ProfileManager.Instance.SetupEmptyProfile();

			Answer<ReturnActionResult>(ProfileManager.Instance.LoadProfile());

			Assert.Equal(1234, Profile.Silver);
			Assert.Equal("Jo \"Ace\" C:\\x", Profile.Name);
			Assert.NotEmpty(Profile.CurrentCollection);
		}

		[Fact]
		public void FixTutorialStepCompletesTheStepAndTheNextStartReadsIt()
		{
			StartTests.Boot();

			Answer<ReturnActionResult>(ProfileManager.Instance.FixTutorialStep("IsSessionHintShowed"));
			Assert.True(Profile.IsComletedTutorial("IsSessionHintShowed"));

			Restart();
			Assert.True(Profile.IsComletedTutorial("IsSessionHintShowed"));
		}

		[Fact]
		public void PanelEnterClearsThePanelsNewFlagAndTheNextStartReadsIt()
		{
			StartTests.Boot();
			Assert.True(Profile.Get("NewShop", true));

			Answer<ReturnActionResult>(ProfileManager.Instance.PanelEnter("ShopPanel"));
			Assert.False(Profile.Get("NewShop", true));

			Restart();
			Assert.False(Profile.Get("NewShop", true));
		}

		[Fact]
		public void ResetProfileBringsBackTheDefaultProfileOnTheNextLoad()
		{
			StartTests.Boot();
			ProfileManager.Instance.SetPlayerName("Changed");
			Profile.Silver = 1;
			ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
			string syncHash = Profile.SyncHash;

			Answer<ReturnActionResult>(ProfileManager.Instance.ResetProfile());
			// ResetProfile leaves the loaded profile as it is. The default, with 300 silver,
			// appears only after the next start.
			Assert.Equal(1, Profile.Silver);

			Restart();
			Assert.Equal(300, Profile.Silver);
			Assert.NotEqual("Changed", Profile.Name);
			// The sync hash survives the reset, and no reset sync hash is left after the restart.
			Assert.Equal(syncHash, Profile.SyncHash);
			Assert.Null(ProfileStorage.Instance.GetResetSyncHash());
		}
			[Fact]
		public void AnUnknownTutorialStepIsAddedAndARepeatedOneStaysASingleCompletedStep()
		{
			StartTests.Boot();
			int steps = Profile.TutorialSteps.Count;

			Answer<ReturnActionResult>(ProfileManager.Instance.FixTutorialStep("no_such_step"));
			// The second fix of the same step adds nothing, so the count grows by one in total.
			Answer<ReturnActionResult>(ProfileManager.Instance.FixTutorialStep("no_such_step"));

			Assert.Equal(steps + 1, Profile.TutorialSteps.Count);
			Assert.True(Profile.TutorialSteps["no_such_step"].Completed);
			Restart();
			Assert.Equal(steps + 1, Profile.TutorialSteps.Count);
			Assert.True(Profile.IsComletedTutorial("no_such_step"));
		}

		[Fact]
		public void EachPanelEntryClearsItsOwnFlagsAndAdvancesTheStatusesOneStep()
		{
			StartTests.Boot();
			Profile.Set("LevelUp", true);
			Talent[] talents = Profile.Talents.Values.ToArray();
			Assert.Contains(talents, t => t.Status == Talent.States.New);
			Assert.Contains(talents, t => t.Status == Talent.States.NotAvailable);
			LevelStatistic level = Profile.StoryLevels["Level01Normal"];
			Assert.Equal(LevelStatistic.Statuses.New, level.Status);

			// An unknown panel clears none of the flags.
			Answer<ReturnActionResult>(ProfileManager.Instance.PanelEnter("NoSuchPanel"));
			Assert.True(Profile.Get("NewCollection", true) && Profile.Get("LevelUp", false) && Profile.Get("FirstPlay", true));

			Answer<ReturnActionResult>(ProfileManager.Instance.PanelEnter("CollectionPanel"));
			Answer<ReturnActionResult>(ProfileManager.Instance.PanelEnter("LevelUpPanel"));
			Answer<ReturnActionResult>(ProfileManager.Instance.PanelEnter("TalentsPanel"));
			// Each panel entry cleared its own flag. Talents marked New moved on, while at least
			// one NotAvailable talent stayed as it was.
			Assert.False(Profile.Get("NewCollection", true) || Profile.Get("LevelUp", true) || Profile.Get("NewTalents", true));
			Assert.All(talents, t => Assert.NotEqual(Talent.States.New, t.Status));
			Assert.Contains(talents, t => t.Status == Talent.States.NotAvailable);

			Answer<ReturnActionResult>(ProfileManager.Instance.PanelEnter("LevelSelectPanel"));
			Assert.Equal(LevelStatistic.Statuses.Seen, level.Status);
			// A second entry while the level is unwon keeps it Seen. Only after a win does the
			// next entry move it to Cleared.
			Answer<ReturnActionResult>(ProfileManager.Instance.PanelEnter("LevelSelectPanel"));
			Assert.Equal(LevelStatistic.Statuses.Seen, level.Status);
			level.Wins = 1;
			Answer<ReturnActionResult>(ProfileManager.Instance.PanelEnter("LevelSelectPanel"));
			Assert.Equal(LevelStatistic.Statuses.Cleared, level.Status);
			// Entering the level select also cleared FirstPlay.
			Assert.False(Profile.Get("FirstPlay", true));

			Restart();
			Assert.False(Profile.Get("NewCollection", true) || Profile.Get("LevelUp", true) || Profile.Get("NewTalents", true) || Profile.Get("FirstPlay", true));
			Assert.All(Profile.Talents.Values, t => Assert.NotEqual(Talent.States.New, t.Status));
			Assert.Equal(LevelStatistic.Statuses.Cleared, Profile.StoryLevels["Level01Normal"].Status);
		}

		[Fact]
		public void ThePartsMissingFromTheSaveLoadAsTheEmptyProfilesAndTheRestIsReadBack()
		{
			StartTests.Boot();
			ProfileManager.Instance.FixTutorialStep("IsSessionHintShowed");
			ProfileManager.Instance.SetPlayerName("Kept");
			int cards = Profile.CurrentCollection.Count;
			// The name is not in the Main part's saved key, yet the restart below still reads
			// Kept, so it is not lost with the deleted parts.
			Assert.DoesNotContain("Kept", PlayerPrefs.GetString(ProfileManager.SNID + ProfileParts.Main));
			Assert.Equal(LevelStatistic.Statuses.New, Profile.StoryLevels["Level01Normal"].Status);

			// The two deleted parts load as the empty profile's, with every level Locked and no
			// grinds. The remaining parts come back as saved.
			PlayerPrefs.DeleteKey(ProfileManager.SNID + ProfileParts.StoryLevels);
			PlayerPrefs.DeleteKey(ProfileManager.SNID + ProfileParts.GrindStatistics);
			Restart();

			Assert.All(Profile.StoryLevels.Values, l => Assert.Equal(LevelStatistic.Statuses.Locked, l.Status));
			Assert.Empty(Profile.Grinds);
			Assert.Equal("Kept", Profile.Name);
			Assert.Equal(cards, Profile.CurrentCollection.Count);
			Assert.True(Profile.IsComletedTutorial("IsSessionHintShowed"));
		}
	
		/// <summary>
		/// Types each character into the name dialog as key presses, then lets it check the name.
		/// </summary>
		static void Type(string text)
		{
			foreach (char ch in text)
			{
				// A backspace character becomes a Backspace key press, and every other character
				// is sent as typed text.
				GUI.SendOnGUI(ch == '\b' ? Event.Key(KeyCode.Backspace) : Event.Key(KeyCode.None, ch));
			}
			// Three frames let the dialog take in the keys before the checks that follow.
			Engine.Frames(3);
		}

		/// <summary>
		/// The name dialog that the start's dialogs manager shows: its prefab asks the server about
		/// the name once the typing has paused for its delay.
		/// </summary>
		[Fact]
		public void TheNameDialogKeepsTheNameWithinThePreferencesLengthAndCharactersAndSavesIt()
		{
			StartTests.Boot();
			bool confirmed = false;
			MessageBoxManager.Instance.ShowLoginDialog((sender, e) => confirmed = true);
			Engine.Frames(1);
			LoginDialogController dialog = MessageBoxManager.Instance.GetComponentsInChildren<LoginDialogController>().Single(d => d.gameObject.activeInHierarchy);

			// The leading spaces and the exclamation mark are dropped, leaving Ab, and the
			// trailing bar is the caret. Two letters are too short, so the accept button stays
			// hidden.
			Type("  A!b");
			Assert.Equal("Ab|", dialog.inputLabel.text);
			Assert.Equal("The name is too short.", dialog.hintLabel.text);
			Assert.False(dialog.acceptButton.IsVisible);

			Type("__жc-Ёжик 2345678901234");
			// Tracing the input: one of the two underscores is kept, every Cyrillic letter is
			// dropped, and the hyphen, space and digits pass. Input stops at 16 characters, so the
			// final 234 is lost.
			Assert.Equal("Ab_c- 2345678901|", dialog.inputLabel.text);
			// The accept button appears only after the typing pause has let the dialog ask the
			// server about the name.
			Assert.True(Engine.RunUntil(() => dialog.acceptButton.IsVisible, 100), "the name was not accepted");
			Assert.Equal("Accepted", dialog.hintLabel.text);

			UICamera.Click(dialog.acceptButton.gameObject);
			Engine.Frames(1);
			Assert.True(confirmed);
			// The caret shown in the label is not part of the saved name.
			Assert.Equal("Ab_c- 2345678901", Profile.Name);

			Restart();
			Assert.Equal("Ab_c- 2345678901", Profile.Name);
		}
	}
}
