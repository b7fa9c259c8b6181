using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScreens2Tests;

namespace Game.Tests
{
	/// <summary>
	/// The leaderboard screen that the start builds, online, where its code asks the server (the
	/// start's server worker, which runs the MockServer's processors) for the world rows as it opens.
	/// </summary>
	public class LeaderboardAnswerTests : EngineFixture, IDisposable
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		void IDisposable.Dispose()
		{
			ConnectionController.Settings = ConnectionController.OFFLINE_SETTINGS;
			Dispose();
		}

		static string Score(UIGrid grid)
		{
			return grid.GetComponentsInChildren<ScoreFriendsRowController>(true).Single().transform.FindChild("ScoreLabel").GetComponent<UILabel>().text;
		}

		[Fact]
		public void OnlineTheWorldTabShowsTheRowsOfTheGetLeaderboardAnswer()
		{
			ConnectionController.Settings = ConnectionController.ONLINE_SETTINGS;
			Boot();
			Assert.False(TransactionManager.Instance.IsOffline);
			Shown(MainMenu, "PlayMenuPanel");
			ScoreController score = Find("ScorePanel").GetComponent<ScoreController>();
			int shown = Profile.Score;
			// The server's score differs from the one the screen shows before its answer, so the
			// row that holds it comes from the answer.
			var asked = new List<ITransaction>();
			ProfileManager.Instance.TransactionCreated += t =>
			{
				if (t.Action.Type == ServerActionTypes.GetLeaderboard)
				{
					asked.Add(t);
					Profile.Score = shown + 1234;
				}
			};

			Click("PlayMenuPanel/ScoreButton");
			Shown(MainMenu, "ScorePanel");
			Assert.True(Engine.RunUntil(() => asked.Count == 1 && asked[0].IsDone, 100));
			Engine.Frame();

			PlayerScorePosition answer = Assert.Single((asked[0].GetResult() as LeaderboardActionResult).Return);
			Assert.Equal(shown + 1234, answer.score);
			Assert.Equal(answer.score.ToString("#,##0"), Score(score.WorldGridPanel));
			// The friends tab is the profile's own list, made before the answer.
			Assert.Equal(shown.ToString("#,##0"), Score(score.FriendsGridPanel));
			Assert.EndsWith(answer.position.ToString(), score.WorldPlaceLabel.text);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}
	}
}
