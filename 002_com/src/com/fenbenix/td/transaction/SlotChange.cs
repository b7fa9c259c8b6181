/*
 * One deck slot change made of a category, a slot index and a card id, each written as an XML
 * attribute or JSON key.
 */
using System.Xml.Serialization;

using com.fenbenix.td.core;

using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    public class SlotChange
    {
        public SlotChange()
        {
        }

        [XmlAttribute("category")]
        [JsonName("category")]
        public CardCategories Category { get; set; }

        [XmlAttribute("slotIndex")]
        [JsonName("slotIndex")]
        public int SlotIndex { get; set; }

        [XmlAttribute("cardId")]
        [JsonName("cardId")]
        public string CardId { get; set; }

        /// <summary>
        /// Formats all three fields, for example "[SlotChange: Category=X, SlotIndex=2,
        /// CardId=abc]".
        /// </summary>
        public override string ToString()
        {
            return string.Format( "[SlotChange: Category={0}, SlotIndex={1}, CardId={2}]", Category, SlotIndex, CardId );
        }
    }
}
