/*
 * XML-mapped settings for one entity: its modifier, abilities, FX, bullet type and unlock
 * prerequisite, with UpgradesSL holding a list of them. The helper methods read the abilities
 * array from last to first.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.prerequisits;
using com.fenbenix.td.core;

[Serializable]
public class UpgradesSL {
  [XmlArray("upgrades"), XmlArrayItem("upgrade")]
  public SettingSL[] upgrades;
}


[Serializable]
public class SettingSL {
  [XmlElement(typeof(ModifierSL), ElementName = "modifier")]
  public ModifierSL                    modifier;
  
  [XmlArray("abilities"), XmlArrayItem("ability")]
  public AbilitySL[]                   abilities;
  
  [XmlElement(typeof(GameEntityFXSL), ElementName = "fx")]
  public GameEntityFXSL                fx;

  [XmlElement]
  public String                        bulletType;

  public AbilitySL[] defaultAbilities;

  [XmlElement(typeof(PrerequisiteSL), ElementName = "unlock_prerequisite")]
  public PrerequisiteSL               unlock_prerequisite = new PrerequisiteSL();
  
  
  public AbilitySL GetAbilityByType(AbilityTypes type) {
    if (abilities == null) {
      return null;
    }

    // Searching backward means the last entry of a repeated type wins.
    for (int a = abilities.Length - 1; a >= 0; a--) {
      if (abilities[a].settings.abilityType == type) {
        return abilities[a];
      }
    }

    return null;
  }

  
  public List<IAbility> GetAbilities() {
    if (abilities == null) {
      // Null, not an empty list, when there are no abilities; results come out in reverse array
      // order.
      return null;
    }

    List<IAbility> result = new List<IAbility>();
    for (int a = abilities.Length - 1; a >= 0; a--) {
      result.Add(abilities[a].GetAbility());
    }

    return result;
  }

  
  public List<IAbility> GetCloneAbilities() {
    if (abilities == null) {
      return null;
    }

    List<IAbility> result = new List<IAbility>();
    for (int a = abilities.Length - 1; a >= 0; a--) {
      // Same walk as GetAbilities, but each entry yields GetAbilityClone.
      result.Add(abilities[a].GetAbilityClone());
    }

    return result;
  }
}
