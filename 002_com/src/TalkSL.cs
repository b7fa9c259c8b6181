using System;
using System.Xml.Serialization;

/// <summary>
/// One talk of a dialog: a notice with the speaking character, the cards it unblocks when it is
/// dismissed, and the hints shown with it.
/// </summary>
[Serializable]
public class TalkSL : NotificationSL {
  /// <summary>
  /// Story talks are shown again when the level is replayed after a win; other talks are not.
  /// </summary>
  [XmlElement("story")]
  public Boolean    story;

  [XmlElement("characterName")]
  public String     characterName;
  [XmlElement("characterIcon")]
  public String     characterIcon;

  /// <summary>
  /// Card keys kept blocked from the start of play until this talk ends.
  /// </summary>
  [XmlArray("unblock_cards"), XmlArrayItem(typeof(String), ElementName = "card")]
  public String[]   unblock_cards;

  [XmlArray("hints"), XmlArrayItem(typeof(HintSL), ElementName = "hint")]
  public HintSL[]   hints;
}
