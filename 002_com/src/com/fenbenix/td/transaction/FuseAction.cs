using System.Xml.Serialization;

using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    /// <summary>
    /// Fusion request: source cards are fused into the target card.
    /// </summary>
    [XmlRoot("action")]
    public class FuseAction : ServerAction
    {
        public FuseAction()
        {
        }

        /// <summary>
        /// The sources come as an array, so a target and source ids alone go to the constructor below.
        /// </summary>
        public FuseAction( string sessionKey, string targetId, string[] sourceIds ) :
            base( ServerActionTypes.FuseCard, sessionKey )
        {
            TargetId = targetId;
            SourceIds = sourceIds;
        }

        /// <summary>
        /// params allows any number of sources, including none, which gives an empty array.
        /// </summary>
        public FuseAction( string targetId, params string[] sourceIds ) :
            this( string.Empty, targetId, sourceIds )
        {
        }

        [XmlElement("target")]
        [JsonName("target")]
        public string TargetId { get; set; }
        
        /// <summary>
        /// XML writes each source as an &lt;id&gt; element inside &lt;source&gt;.
        /// </summary>
        [XmlArray("source")]
        [XmlArrayItem("id")]
        [JsonName("source")]
        public string[] SourceIds { get; set; }
    }
}
