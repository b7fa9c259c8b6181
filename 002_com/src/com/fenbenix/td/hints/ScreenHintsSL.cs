using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.hints
{
    /// <summary>
    /// The hints of one screen, found by key.
    /// </summary>
    [Serializable]
    public class ScreenHintsSL
    {
        [XmlAttribute("key")] public string key;
        [XmlElement("hint")] public HintArrowSL[] hint;
    }
}
