/*
 * Maps the login result: its "ret" payload is a LoginReturn holding the session key, an unsync
 * flag and a level, each as an XML attribute or JSON key.
 */
using System.Xml.Serialization;

using com.fenbenix.objectmodel;
using com.fenbenix.td.model;
using com.fenbenix.td.core;

using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    /// <summary>
    /// Its members are attributes, so in XML they appear on the &lt;ret&gt; element itself.
    /// </summary>
    public class LoginReturn
    {
        public LoginReturn()
        {
        }

        [XmlAttribute("session")]
        [JsonName("session")]
        public string Session { get; set; }
        
        [XmlAttribute("unsync")]
        [JsonName("unsync")]
        public bool Unsync { get; set; }
        
        [XmlAttribute("level")]
        [JsonName("level")]
        public int Level { get; set; }
    }
    
	[XmlRoot("result")]
	public class OfflineLoginActionResult : ServerActionResult
	{
        public OfflineLoginActionResult()
		{
		}
		
        [XmlElement("ret")]
        [JsonName("ret")]
        public LoginReturn Return { get; set; }
	}
}
