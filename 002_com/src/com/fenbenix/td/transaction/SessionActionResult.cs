/*
 * Result type whose "ret" payload is the SessionReward earned for the finished session.
 */
using System.Xml.Serialization;

using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
	[XmlRoot("result")]
	public class SessionActionResult : ServerActionResult
	{
        public SessionActionResult()
		{
		}
		
        [XmlElement("ret")]
        [JsonName("ret")]
		public SessionReward Return { get; set; }       
	}
}
