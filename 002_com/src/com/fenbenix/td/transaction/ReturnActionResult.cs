/*
 * Result type whose "ret" payload is a single string.
 */
using System.Xml.Serialization;

using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
	[XmlRoot("result")]
	public class ReturnActionResult : ServerActionResult
	{
        public ReturnActionResult()
		{
		}
		
		[XmlElement("ret")]
		[JsonName("ret")]
		public string Return { get; set; }
	}
}
