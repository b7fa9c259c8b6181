/*
 * Plain data for one achievement's key and progress count, serialized as JSON "key" and
 * "progress".
 */
using System;

using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    public class AchieveStatus
    {
        public AchieveStatus()
        {

        }

        public AchieveStatus( string achieveKey, int progress )
        {
            Key = achieveKey;
            Progress = progress;
        }

        [JsonName( "key" )]
        public string Key { get; set; }

        [JsonName( "progress" )]
        public int Progress { get; set; }
    }
}
