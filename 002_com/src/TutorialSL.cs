using System;
using System.Xml.Serialization;

/// <summary>
/// The tutorial resource: blocks of steps, each block started once by its trigger.
/// </summary>
[Serializable]
public class TutorialSL
{
  [XmlElement("block")]
  public TutorialBlock[] blocks;
}

/// <summary>
/// A run of tutorial steps. It starts when its trigger fires with triggerValue (an empty value
/// matches any); id is the key under which the profile records the block as completed.
/// </summary>
[Serializable]
public class TutorialBlock
{
  [XmlAttribute("id")]
  public string id;

  [XmlAttribute("trigger")]
  public TutorialTrigger trigger;

  [XmlAttribute("triggerValue")]
  public string triggerValue = string.Empty;

  [XmlElement("action")]
  public TutorialAction[] actions;
}
