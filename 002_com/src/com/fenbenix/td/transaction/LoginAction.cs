/*
 * Login request whose credential fields are all written as XML attributes on the action element,
 * or as matching JSON keys.
 */
using System.Xml.Serialization;

using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    [XmlRoot("action")]
    public class LoginAction : ServerAction
    {
        public LoginAction()
        {
        }

        /// <summary>
        /// The request carries an empty session key; the session string comes back in the result's
        /// LoginReturn.Session.
        /// </summary>
        public LoginAction( LoginTypes loginType, string snid, string token, string protocol, string syncHash ) :
            base( ServerActionTypes.Login, string.Empty )
        {
            LoginType = loginType;
            SNId = snid;
            Token = token;
            Protocol = protocol;
            SyncHash = syncHash;
        }

        /// <summary>
        /// Serialized under the name "authType", not "loginType", in both XML and JSON.
        /// </summary>
        [XmlAttribute("authType")]
        [JsonName("authType")]
        public LoginTypes LoginType { get; set; }

        [XmlAttribute("snid")]
        [JsonName("snid")]
        public string SNId { get; set; }

        [XmlAttribute("token")]
        [JsonName("token")]
        public string Token { get; set; }
        
        [XmlAttribute("protocol")]
        [JsonName("protocol")]
        public string Protocol { get; set; }

        [XmlAttribute("syncHash")]
        [JsonName("syncHash")]
        public string SyncHash { get; set; }
    }
}
