using System;
using System.Xml.Serialization;
using com.fenbenix.td.map;

/// <summary>
/// Cutscene started by a dialog: a map object put at a tile or position, an optional camera
/// animation, and an object of the scene switched off while it plays.
/// </summary>
[Serializable]
public class CutsceneSL {
  [XmlElement("prefab")]
  public String     prefab;
  [XmlElement("cameraAnimation")]
  public String     cameraAnimation;
  [XmlElement("destroyObject")]
  public String     destroyObject;

  /// <summary>
  /// Seconds the cutscene object stays before the cutscene ends.
  /// </summary>
  [XmlElement("duration")]
  public Single     duration;
  [XmlElement("hideHUD")]
  public Boolean    hideHUD;
  [XmlElement("dontDestroy")]
  public Boolean    dontDestroy;

  [XmlElement("location")]
  public CutsceneLocationSL location;

  /// <summary>
  /// Euler angles of the cutscene object.
  /// </summary>
  [XmlElement("rotation")]
  public PositionSL rotation;
}

/// <summary>
/// Where the cutscene object goes: the centre of the named tile, else the given position.
/// </summary>
[Serializable]
public class CutsceneLocationSL {
  [XmlAttribute("tile")]
  public String     tile;

  [XmlElement("position")]
  public PositionSL position;
}
