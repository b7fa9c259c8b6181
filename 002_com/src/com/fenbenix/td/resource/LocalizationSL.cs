/*
 * XML shape for translations: a data element holding item elements, each giving a key and its
 * translation as attributes.
 */
using System.Xml.Serialization;

namespace com.fenbenix.td.resource
{
    public class LocalizationSL
    {
        public LocalizationSL() { }
        [XmlArray("data")]
        [XmlArrayItem("item")]
        public LocalizationItemSL[] data;
    }
    
    public class LocalizationItemSL
    {
        public LocalizationItemSL() { }
        [XmlAttribute("key")] public string key;
        [XmlAttribute("translation")] public string translation;
    }
}
