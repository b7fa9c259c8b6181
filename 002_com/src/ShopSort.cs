/*
 * XML-mapped shop sort order: a named list of key and position pairs, looked up by key.
 */
using System;
using System.Xml.Serialization;

[Serializable()]
public class ShopSortSL
{
	[XmlAttribute("name")]
	public string name ;
	[XmlArray("data")]
	[XmlArrayItem("item", typeof(ShopSortPositionSL))]
	public ShopSortPositionSL[] position ;
	
	/// <summary>
	/// Returns the positionNum of the first matching key, or 0 when none matches, so a missing key
	/// reads the same as position 0.
	/// </summary>
	public int GetPositionAtName(string name)
	{
		foreach(ShopSortPositionSL pos in position)
		{
			if (pos.key == name)
				return pos.positionNum;
		}
		return 0;
	}
}

[Serializable()]
public class ShopSortPositionSL
{
	[XmlAttribute("key")]
	public string key;

	[XmlAttribute("position")]
	public int positionNum;
}
