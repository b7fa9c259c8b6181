/*
 * XML-mapped story data holding a name, an array of heroes and an array of comics, each with its
 * own unlock prerequisite. The two lookups scan their array in order and return the first entry
 * whose name matches exactly, or null when none does.
 */
using System;
using System.Xml.Serialization;

[Serializable]
public class EncyclopediaStorySL
{
	[XmlAttribute("name")]
	public string name;

	[XmlArray("hero_data"), XmlArrayItem(typeof(Hero), ElementName="hero")]
	public Hero[] hero;

	[XmlArray("comics_data"), XmlArrayItem(typeof(ComicsData), ElementName="comics")]
	public ComicsData[] comics;

	/// <summary>
	/// Linear scan with ordinal string equality, so the first duplicate name wins; the comics array
	/// must have been filled before this is called.
	/// </summary>
	public ComicsData GetComicsDataAtName(string name)
	{
		foreach (ComicsData comicsData in this.comics) {
			if (comicsData.name == name)
				return comicsData;
		}
		return null;
	}

	public Hero GetHeroAtName(string name)
	{
		foreach (Hero _hero in this.hero) {
			if (_hero.name == name)
				return _hero;
		}
		return null;
	}
}

[Serializable]
public class Hero {

	[XmlAttribute("name")]
	public string name;	

	[XmlAttribute("keyName")]
	public string keyName;	

	[XmlAttribute("img")]
	public string img;	

	[XmlAttribute("title")]
	public string title;

	/// <summary>
	/// Initialised inline, so when the element is absent from the XML the serializer leaves this
	/// default prerequisite in place rather than null.
	/// </summary>
	[XmlElement(typeof(com.fenbenix.td.prerequisits.PrerequisiteSL), ElementName = "unlock_prerequisite")]
	public com.fenbenix.td.prerequisits.PrerequisiteSL unlock_prerequisite = new com.fenbenix.td.prerequisits.PrerequisiteSL();
}

[Serializable]
public class ComicsData {
	[XmlAttribute("name")]
	public string name;
	
	[XmlAttribute("title")]
	public string title;	

	[XmlAttribute("info")]
	public string infoIcon;	

	[XmlAttribute("infoText")]
	public string infoText;	

	[XmlAttribute("sceneName")]
	public string sceneName;

	/// <summary>
	/// Same default as on Hero: a missing element yields a fresh prerequisite instead of null.
	/// </summary>
	[XmlElement(typeof(com.fenbenix.td.prerequisits.PrerequisiteSL), ElementName = "unlock_prerequisite")]
	public com.fenbenix.td.prerequisits.PrerequisiteSL unlock_prerequisite = new com.fenbenix.td.prerequisits.PrerequisiteSL();
}
