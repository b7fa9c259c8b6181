/*
 * Returns a one-entry leaderboard holding only the local profile, cast to Player, with its Score
 * and position 1. No other players are read and nothing is changed.
 */
using System;
using com.fenbenix.td.transaction;
using com.fenbenix.td.model;

namespace com.fenbenix.td.logic
{
    public class GetLeaderboardActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            LeaderboardActionResult returnActionResult =
                new LeaderboardActionResult { Type = ServerActionTypes.GetLeaderboard };

            returnActionResult.Return = new PlayerScorePosition[] {
                new PlayerScorePosition((Player)ProfileManager.Instance.Profile){ score = ProfileManager.Instance.Profile.Score, position = 1 }
            };

            return returnActionResult;

        }
    }
}
