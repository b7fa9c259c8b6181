/*
 * Result type whose "ret" payload is an array of PlayerScorePosition entries, one per player
 * listed with position and score.
 */
using com.fenbenix.td.model;

using com.fenbenix.td.transaction;

using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    [System.Xml.Serialization.XmlRoot("result")]
    public class LeaderboardActionResult : ServerActionResult
    {
        public LeaderboardActionResult()
        {
        }

        [System.Xml.Serialization.XmlElement("ret")]
        [JsonName("ret")]
        public com.fenbenix.td.transaction.PlayerScorePosition[] Return { get; set; }
    }
}
