/*
 * One leaderboard row with id, name, avatar URL, position and score, stored as public fields
 * mapped to JSON keys.
 */
using com.fenbenix.td.model;

using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    public class PlayerScorePosition
    {
        [JsonName("id")]
        public string id;
        
        [JsonName("name")]
        public string name;

        [JsonName("avatarURL")]
        public string avatarURL;

        [JsonName("position")]
        public int position;

        [JsonName("score")]
        public int score;

        public PlayerScorePosition()
        {
        }

        /// <summary>
        /// Copies only identity fields from the Player; position and score stay 0 until set.
        /// </summary>
        public PlayerScorePosition(Player player)
        {
            id = player.Id;
            name = player.Name;
            avatarURL = player.AvaratURL;
        }
    }
}
