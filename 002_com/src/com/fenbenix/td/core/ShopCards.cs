/*
 * XML-mapped shop card catalogue. It holds a general shop list of cards, each with an evolution
 * level and power, plus per-card purchase settings looked up by their Cards key.
 */
namespace com.fenbenix.td.core
{
	using System.Xml;
	using System.Linq;
	using System.Xml.Serialization;

	public class ShopCardsSL
	{
		[XmlAttribute("name")]
		public string name;

		[XmlArray("generalShop")]
		[XmlArrayItem("item")]
		public ShopCardSL[] generalShop;

		[XmlArray("data")]
		[XmlArrayItem("item", typeof(ShopCardSettingSL))]
		public ShopCardSettingSL[] items;

		public ShopCardSettingSL GetByKey( Cards key )
		{
			if ( items == null ) return null;

			// Returns the first setting whose key matches, or null when none matches or items is
			// absent.
			return items.FirstOrDefault( c => c.key == key );
		}
	}

	
	public class ShopCardSettingSL
	{
		[XmlAttribute("key")]
		public Cards key;

		[XmlAttribute("price")]
		public int price;

		[XmlAttribute("currency")]
		public Currency currency;

		/// <summary>
		/// XmlSerializer keeps the initializer value when an attribute is missing, so cards default
		/// to no rebuy, minimum level 0 and no parent card.
		/// </summary>
		[XmlAttribute("rebuy")]
		public bool canRebuy = false;

		[XmlAttribute("requiredMinLevel")]
		public int requiredMinLevel = 0;

		[XmlAttribute("parentCard")]
		public Cards parentCard = Cards.None;
	}

	public class ShopCardSL
	{
		[XmlAttribute("key")]
		public Cards key;

		/// <summary>
		/// Read from the XML attribute level, not from evolLevel.
		/// </summary>
		[XmlAttribute("level")]
		public int evolLevel;
		[XmlAttribute("power")]
		public float power;
	}
}
