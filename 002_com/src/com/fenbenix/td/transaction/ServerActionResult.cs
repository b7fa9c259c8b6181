/*
 * Base for every server reply. It carries the action type, an optional error and a model
 * difference tree under the <result> root element.
 */
using System;
using System.Xml.Serialization;

using JsonFx.Json;

using com.fenbenix.objectmodel;

namespace com.fenbenix.td.transaction
{
    [XmlRoot("result")]
    public class ServerActionResult
    {
        public ServerActionResult()
        {
        }

        [XmlAttribute("type")]
        [JsonName("type")]
        public ServerActionTypes Type { get; set; }

        [XmlElement("error")]
        [JsonName("error")]
        public ServerError Error { get; set; }
        
        /// <summary>
        /// The "diff" element holds the model changes sent back with the reply as a
        /// DifferenceTreeNode.
        /// </summary>
        [XmlElement("diff")]
        [JsonName("diff")]
        public DifferenceTreeNode ModelDiff { get; set; }        
    }
}
