/*
 * Builds an EvolCard request that names two cards by id, serialized as "first" and "second"
 * elements or JSON keys.
 */
using System.Xml.Serialization;

using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    [XmlRoot("action")]
    public class EvolutionAction : ServerAction
    {
        public EvolutionAction()
        {
        }

        public EvolutionAction( string sessionKey, string firstId, string secondId ) :
            base( ServerActionTypes.EvolCard, sessionKey )
        {
            FirstId = firstId;
            SecondId = secondId;
        }

        /// <summary>
        /// Leaves SessionKey empty, to be filled before the request goes out.
        /// </summary>
        public EvolutionAction( string firstId, string secondId ) :
            this( string.Empty, firstId, secondId )
        {
        }

        [XmlElement("first")]
        [JsonName("first")]
        public string FirstId { get; set; }

        [XmlElement("second")]
        [JsonName("second")]
        public string SecondId { get; set; }

        public override string ToString()
        {
            return base.ToString() + "/n" + string.Format( "[EvolutionAction: FirstId={0}, SecondId={1}]", FirstId, SecondId );
        }
    }
}
