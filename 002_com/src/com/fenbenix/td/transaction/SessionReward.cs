/*
 * Reward breakdown returned after a session. Experience, silver and score each come as base and
 * life parts plus a total, with a bonus part for experience and silver. A star count and two flags
 * show a level-up and a new high score. Only JsonFx names are given, so XmlSerializer would fall
 * back to the property names.
 */
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
	public class SessionReward
	{
        public SessionReward()
		{
		}

        [JsonName("baseExp")]
        public int BaseExp { get; set; }

        [JsonName("lifeExp")]
        public int LifeExp { get; set; }

        [JsonName("bonusExp")]
        public int BonusExp { get; set; }

        [JsonName("totalExp")]
        public int TotalExp { get; set; }

        [JsonName("baseSilver")]
        public int BaseSilver { get; set; }

        [JsonName("lifeSilver")]
        public int LifeSilver { get; set; }

        [JsonName("bonusSilver")]
        public int BonusSilver { get; set; }

        [JsonName("totalSilver")]
        public int TotalSilver { get; set; }

        [JsonName("baseScore")]
        public int BaseScore { get; set; }

        [JsonName("lifeScore")]
        public int LifeScore { get; set; }

        [JsonName("totalScore")]
        public int TotalScore { get; set; }

        [JsonName("stars")]
        public int Stars { get; set; }

        [JsonName("levelUp")]
        public bool LevelUp { get; set; }

        [JsonName("newHighScore")]
        public bool NewHighScore { get; set; }
	}
}
