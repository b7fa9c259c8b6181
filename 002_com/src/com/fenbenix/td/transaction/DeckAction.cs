/*
 * Builds a ChangeDeck request that carries one or more card slot changes, serialized as <changes>
 * with one <slot> element per change, or as a JSON "changes" array.
 */
using System.Xml.Serialization;

using JsonFx.Json;

using com.fenbenix.td.core;

namespace com.fenbenix.td.transaction
{
    [XmlRoot("action")]
    public class DeckAction : ServerAction
    {
        public DeckAction()
        {
        }

        /// <summary>
        /// Wraps a single category, slot and card into a one-element SlotChanges array.
        /// </summary>
        public DeckAction( string sessionKey, CardCategories category, int slotIndex, string cardId ) :
            base( ServerActionTypes.ChangeDeck, sessionKey )
        {
            SlotChanges = new[] { new SlotChange { Category = category, CardId = cardId, SlotIndex = slotIndex } };
        }

        public DeckAction( string sessionKey, params SlotChange[] slots ) :
            base( ServerActionTypes.ChangeDeck, sessionKey )
        {
            SlotChanges = slots;
        }

        /// <summary>
        /// Uses an empty session key, so SessionKey has to be set before sending if the server
        /// needs one.
        /// </summary>
        public DeckAction( params SlotChange[] slots ) :
            this( string.Empty, slots )
        {
        }
        
        [XmlArray("changes")]
        [XmlArrayItem("slot")]
        [JsonName("changes")]
        public SlotChange[] SlotChanges { get; set; }

        public bool ContainsCategory( CardCategories category )
        {
            // Returns false for both a null and an empty change list; otherwise it returns true as
            // soon as any change matches the category.
            if( SlotChanges == null || SlotChanges.Length == 0 ) return false;

            foreach( var change in SlotChanges )
                if( change.Category == category )
                    return true;

            return false;
        }

        public override string ToString()
        {
            return base.ToString() + "/n" + string.Format( "[DeckAction: SlotChanges={0}]", SlotChanges );
        }
    }
}
