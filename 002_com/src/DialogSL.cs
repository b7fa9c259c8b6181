using System;
using System.Xml.Serialization;
using com.fenbenix.td.core;

/// <summary>
/// Scripted map dialog read from the map XML: when its trigger fires, the optional cutscene starts
/// and the talks are queued in order.
/// </summary>
[Serializable]
public class DialogSL {
  [XmlElement("trigger")]
  public DialogTriggerSL  trigger;

  [XmlArray("talks"), XmlArrayItem(typeof(TalkSL), ElementName = "talk")]
  public TalkSL[]         talks;

  [XmlElement("cutscene")]
  public CutsceneSL       cutscene;
}

/// <summary>
/// What fires a dialog. value is the time in seconds for Timer, the 1-based wave or stage number
/// for the wave and stage triggers, and for the other triggers the fire count of that trigger type
/// below which the dialog no longer fires; valueString names the tower or card type when needed.
/// </summary>
[Serializable]
public class DialogTriggerSL {
  [XmlAttribute("type")]
  public DialogTriggerTypes type;

  [XmlAttribute("value")]
  public Single           value;

  [XmlAttribute("valueString")]
  public String           valueString;
}
