using System;
using System.Xml.Serialization;

/// <summary>
/// One section of the credits: a localization key for its title and the people listed under it,
/// read from the "credits" XML (&lt;section title="..."&gt;&lt;member name="..."/&gt;...&lt;/section&gt;).
/// </summary>
[Serializable]
public class CreditsSection
{
    [Serializable]
    public class Member
    {
        [XmlAttribute("name")]
        public string name;
    }

    [XmlAttribute("title")]
    public string title;

    [XmlElement("member")]
    public Member[] members = new Member[0];
}
