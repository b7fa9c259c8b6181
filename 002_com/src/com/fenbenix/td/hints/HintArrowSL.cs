using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.hints
{
    /// <summary>
    /// One dotted arrow with its caption, in the coordinates of the 1024x768 view with the origin at
    /// the lower-left corner.
    /// </summary>
    [Serializable]
    public class HintArrowSL
    {
        [XmlElement("coords")] public HintCoordsSL coords;
        [XmlElement("text")] public HintTextSL text;
    }

    /// <summary>
    /// The arrow runs from start to end. steps is the number of dots spread evenly along it; when it
    /// is 0, a dot is laid every vectorSteps units instead.
    /// </summary>
    [Serializable]
    public class HintCoordsSL
    {
        [XmlAttribute("startX")] public float startX;
        [XmlAttribute("startY")] public float startY;
        [XmlAttribute("endX")] public float endX;
        [XmlAttribute("endY")] public float endY;
        [XmlAttribute("steps")] public int steps;
        [XmlAttribute("vectorSteps")] public float vectorSteps;
    }

    /// <summary>
    /// The caption: top corner at x, y, aligment "Left", "Right" or "Center", lines wrapped at max
    /// pixels; the small text goes under the big one.
    /// </summary>
    [Serializable]
    public class HintTextSL
    {
        [XmlAttribute("x")] public float x;
        [XmlAttribute("y")] public float y;
        [XmlAttribute("aligment")] public string aligment = "Left";
        [XmlAttribute("max")] public int max;
        [XmlElement("bigText")] public string bigText;
        [XmlElement("smallText")] public string smallText;
    }
}
