/*
 * Base request sent to the server: an action type and a session key. They are written as the
 * "type" and "session" attributes of an <action> root element, or as JSON keys.
 */
using System.Xml.Serialization;

using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
	[XmlRoot("action")]
	public class ServerAction
	{
        /// <summary>
        /// A parameterless constructor is needed by XmlSerializer to create the object when
        /// deserializing.
        /// </summary>
        public ServerAction()
		{
		}

        /// <summary>
        /// Sets the session key to an empty string rather than leaving it null.
        /// </summary>
        public ServerAction( ServerActionTypes type )
		{
            Type = type;
            SessionKey = string.Empty;
		}

        public ServerAction( ServerActionTypes type, string sessionKey )
        {
            Type = type;
            SessionKey = sessionKey;
        }

        [XmlAttribute("type")]
        [JsonName("type")]
        public ServerActionTypes Type { get; set; }

        [XmlAttribute("session")]
        [JsonName("session")]
        public string SessionKey { get; set; }

        public override string ToString()
        {
            return string.Format( "[ServerAction: Type={0}, SessionKey={1}]", Type, SessionKey );
        }
	}
}
