/*
 * Boots the game through a ConnectionController and checks the menu it reaches, the loaded
 * resources and profile, and that a saved player name is read again on a second boot. It also
 * checks how MockServer answers actions: an error answer reaches the transaction as a
 * ServerActionException, without retries. Boot is used by other test classes too; it waits for
 * IsBooted or BootError and then asserts that no error occurred.
 */
using System;
using com.fenbenix.td.resource;
using com.fenbenix.td.transaction;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StartTests : EngineFixture
	{
		/// <summary>
		/// Starts the game as the host does and runs frames until it is in the menu.
		/// </summary>
		internal static ConnectionController Boot()
		{
			// Adding the component starts the boot, and the frames run by RunUntil drive it.
			ConnectionController start = new GameObject("ConnectionController").AddComponent<ConnectionController>();
			// Stops on either outcome, so a failed boot shows its error in the next assert rather
			// than as a timeout.
			Assert.True(Engine.RunUntil(() => start.IsBooted || start.BootError != null, 2000), "the start did not end");
			Assert.Null(start.BootError);
			return start;
		}

		[Fact]
		public void TheStartEntersTheMenuWithTheProfileAndTheNextStartReadsTheSavedOne()
		{
			Boot();

			Assert.Equal("MenuScene", Application.loadedLevelName);
			Assert.False(string.IsNullOrEmpty(ProfileManager.SessionKey));
			// There is one resource setting per RESOURCES entry.
			Assert.Equal(ConnectionController.RESOURCES.Length, ResourceManager.Instance.resourceSettings.Length);
			Assert.NotEmpty(ResourceManager.Instance.Levels.levels);
			Assert.NotEmpty(ResourceManager.Instance.CardResources);
			Assert.NotEmpty(ProfileManager.Instance.Profile.StoryLevels);
			Assert.NotEmpty(ProfileManager.Instance.Profile.CurrentCollection);
			Assert.NotEqual("#DOWNLOADING", Localization.instance.Get("#DOWNLOADING"));

			ITransaction named = ProfileManager.Instance.SetPlayerName("Second");
			// The transaction is done at once, without running frames.
			Assert.True(named.IsDone && named.Error == null);

			// The second boot must read the profile saved with the new name.
			Engine.Reset();
			Boot();
			Assert.Equal("Second", ProfileManager.Instance.Profile.Name);
		}

		[Fact]
		public void AProcessorsErrorAnswerReachesTheCallerAsAServerActionException()
		{
			Boot();
			int silver = ProfileManager.Instance.Profile.Silver;

			ITransaction bought = ProfileManager.Instance.BuyTalent(new com.fenbenix.td.model.Talent { Key = "no_such_talent" });

			Assert.True(bought.IsDone);
			// The exception's Id must be 401, and the silver must stay unchanged.
			Assert.Equal(401, Assert.IsType<ServerActionException>(bought.Error).Id);
			Assert.Equal(silver, ProfileManager.Instance.Profile.Silver);
		}
	}

	public class MockServerTests : EngineFixture
	{
		MockServer Server()
		{
			// Adding the component is enough for MockServer.Instance to be used; no frames are
			// run, unlike in Boot.
			new GameObject("ConnectionController").AddComponent<ConnectionController>();
			return MockServer.Instance;
		}

		[Fact]
		public void AnActionWithNoProcessorAnswersAServerErrorThatIsNotRetried()
		{
			Server();

			ITransaction login = ProfileManager.Instance.GetFriends();

			Assert.True(login.IsDone);
			Assert.IsType<ServerActionException>(login.Error);
			// The error comes back with zero failed attempts.
			Assert.Equal(0, login.FailedAttemptsCount);
		}

		[Fact]
		public void AJsonRequestIsReadAsTheRequestTypeAndABadOneAnswersItsError()
		{
			MockServer server = Server();
			object answer = null;
			Exception failure = null;
			// Each answer overwrites both captured values, so after the bad request a null answer
			// shows that the error replaced the earlier response.
			server.Done += (id, response, error) => { answer = response; failure = error; };

			// The answer arrives inside StartProcessing, so it is checked right after the call.
			server.StartProcessing("1", ServerActionTypes.GetLocalization, "{\"type\":\"GetLocalization\",\"param\":\"English\"}");
			Assert.Null(failure);
			Assert.NotEmpty(((LocalizationSL)answer).data);

			// The JSON is cut short, so it cannot be read as a request.
			server.StartProcessing("2", ServerActionTypes.GetLocalization, "{\"type\":");
			Assert.Null(answer);
			Assert.NotNull(failure);
		}
	}
}
