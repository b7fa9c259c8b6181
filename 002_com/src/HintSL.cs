using System;
using System.Xml.Serialization;
using com.fenbenix.td.core;

/// <summary>
/// Hint shown together with a talk. A Map hint sits on the object named snapObject, or on every
/// object tagged snapObjects whose entity is named snapObjectsName; a GUI hint points at the card
/// or HUD element named snapObjectName; a Camera hint moves the camera to snapObject.
/// </summary>
[Serializable]
public class HintSL : NotificationSL {
  [XmlElement("type")]
  public HintTypes  type;

  [XmlElement("snapObject")]
  public String     snapObject;
  [XmlElement("snapObjectName")]
  public String     snapObjectName;

  [XmlElement("snapObjects")]
  public String     snapObjects;
  [XmlElement("snapObjectsName")]
  public String     snapObjectsName;
}
