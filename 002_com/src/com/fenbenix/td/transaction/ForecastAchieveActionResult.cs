/*
 * Result type whose "ret" payload is a list of AchieveStatus entries, each giving an achievement
 * key and its progress.
 */
using System.Xml.Serialization;

using com.fenbenix.td.model;

using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    [XmlRoot("result")]
    public class ForecastAchieveActionResult : ServerActionResult
    {
        public ForecastAchieveActionResult()
        {
        }
        
        [XmlElement("ret")]
        [JsonName("ret")]
        public AchieveStatus[] Return { get; set; }
    }
}
