using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.hints
{
    /// <summary>
    /// The "hints" resource: for each screen, the arrows and captions that HintManager draws over it.
    /// </summary>
    [Serializable]
    public class HintsSL
    {
        [XmlArrayItem("screen")] [XmlArray("screens")] public ScreenHintsSL[] screens;

        /// <summary>
        /// Returns the hints of the screen with this key; the first match wins, and null means none.
        /// </summary>
        public ScreenHintsSL GetHintWithKey(string key)
        {
            if (screens == null)
                return null;

            foreach (var s in screens)
            {
                if (s.key == key)
                {
                    return s;
                }
            }
            return null;
        }
    }
}
