/*
 * Generic request for any ServerActionTypes value that needs a single string argument, sent as the
 * "param" attribute or JSON key.
 */
using System.Xml.Serialization;

using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    [XmlRoot("action")]
    public class ParamAction : ServerAction
    {
        public ParamAction()
        {
        }

        public ParamAction( ServerActionTypes type, string sessionKey, string param ) :
            base( type, sessionKey )
        {
            Param = param;
        }

        /// <summary>
        /// Leaves SessionKey empty for the caller to set.
        /// </summary>
        public ParamAction( ServerActionTypes type, string param ) :
            this( type, string.Empty, param )
        {
        }

        [XmlAttribute("param")]
        [JsonName("param")]
        public string Param { get; set; }
    }
}
