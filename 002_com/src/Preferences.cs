/*
 * Plain data types that XmlSerializer maps to a named preferences document. The document has three
 * item lists, and each item carries name and sprite attributes with its element text as data. Two
 * item kinds add a numeric range or an integer id.
 */
using System;
using System.Xml.Serialization;

[Serializable]
public class PreferencesSL
{
    [XmlAttribute("name")]
    public String name;

    [XmlArray("data")]
    [XmlArrayItem(typeof(PreferenceSL), ElementName = "item")]
    public PreferenceSL[] preferences;

    [XmlArray("range_data")]
    [XmlArrayItem(typeof(RangePreferenceSL), ElementName = "item")]
    public RangePreferenceSL[] rangePreferences;

    [XmlArray("rg_data")]
    [XmlArrayItem(typeof(RGPreferenceSL), ElementName = "item")]
    public RGPreferenceSL[] rgPreferences;
}

[Serializable]
public class PreferenceSL
{
    [XmlAttribute("name")]
    public String name;

    [XmlAttribute("sprite")]
    public String sprite;

    [XmlText]
    public String data;
}

[Serializable]
public class RangePreferenceSL : PreferenceSL
{
    /// <summary>
    /// The defaults span the whole float range, so an item without from or to attributes keeps
    /// these outer bounds.
    /// </summary>
    [XmlAttribute("from")]
    public float from = Single.MinValue;

    [XmlAttribute("to")]
    public float to = Single.MaxValue;
}

[Serializable]
public class RGPreferenceSL : PreferenceSL
{
    [XmlAttribute("id")]
    public Int32 id;
}
