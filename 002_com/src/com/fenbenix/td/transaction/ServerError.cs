/*
 * Server error with a numeric id and a message.
 */
using System.Xml.Serialization;

using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    public class ServerError
    {
        public ServerError()
        {
        }

        [XmlAttribute("id")]
        [JsonName("id")]
        public int Id { get; set; }

        /// <summary>
        /// In XML the message is the element's inner text, while JSON reads it from "msg".
        /// </summary>
        [XmlText]
        [JsonName("msg")]
        public string Message { get; set; }
    }
}
