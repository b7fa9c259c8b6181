/*
 * Describes one notification as read from XML: its text or localization key, icon, prefab, the
 * play or game state that dismisses it, timing, modality, entity events and sounds. IsValid
 * rejects an entry that has neither text nor its own prefab.
 */
using System;
using System.Xml.Serialization;
using com.fenbenix.td.core;

[Serializable]
public class NotificationSL {
  [XmlElement("text")]
  public String   text;
  [XmlElement("locKey")]
  public String   locKey;
  [XmlElement("icon")]
  public String   icon;
  [XmlElement("showValue")]
  public Boolean  showValue;
  
  [XmlElement("dismissOnPlayState")]
  public GamePlayStates dismissOnPlayState;
  
  [XmlElement("dismissOnGameState")]
  public GameStates dismissOnGameState;
  
  /// <summary>
  /// An absent prefab element keeps this default, which IsValid treats as needing text.
  /// </summary>
  [XmlElement("prefab")]
  public String                   prefab    = "blankNotification";

  [XmlElement("tapOnScreenDismiss")]
  public Boolean                  tapOnScreenDismiss;

  [XmlElement("pauseGameOnAppear")]
  public Boolean                  pauseGameOnAppear;
  [XmlElement("showTimer")]
  public Single                   showTimer;
  
  [XmlElement("entityType")]
  public String                   entityType;
  [XmlElement("dontLock")]
  public Boolean                  dontLock;
  [XmlElement("notModal")]
  public Boolean                  notModal;

  [XmlElement(typeof(GameEntityEventsSL), ElementName = "entityEvents")]
  public GameEntityEventsSL   entityEvents;
  

	/// <summary>
    /// is not inside XML
  /// </summary>
  public String                   optionalText;

  [XmlArray("sfx"), XmlArrayItem(typeof(GameEntitySFXSL), ElementName = "event")]
  public GameEntitySFXSL[] sfx;

  [XmlElement(typeof(VoiceSFXSL), ElementName = "voice")]
  public VoiceSFXSL   voicesfx;

  public Boolean IsValid {
    get {
      // Example: empty text with the default prefab is invalid; empty text with any other prefab,
      // or any text, is valid. locKey is not checked.
      if (String.IsNullOrEmpty(text) && prefab == "blankNotification") return false;
      return true;
    }
  }
}
