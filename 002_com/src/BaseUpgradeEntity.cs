/*
 * An upgrade restyles the entity it belongs to and carries extra abilities. InitWithOwnerOrType
 * records each of the owner's model renderers with its current material and loads an upgrade
 * material named after it and the upgrade level, so UpgradeLevel must be set first. Activate puts
 * the upgrade materials on the owner and Deactivate puts the recorded ones back. ResetEntity adds
 * the abilities from the settings given through the settings setter.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Collections.Generic;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;

public class BaseUpgradeEntity : GameEntity, IReusable {
  #region Properties

  /// <summary>
  /// Forms the end of the material path: a material named Stone at level 2 loads
  /// Materials/Towers/Stone_upgrade2.
  /// </summary>
  protected int                                _upgradeLevel;
  protected Transform                          _upgradesContainer;
  protected GameEntity                         _upgradeOwnerEntity;
  protected Dictionary<Renderer, Material>     _upgradeMaterials;
  protected Dictionary<Renderer, Material>     _defaultOwnerMaterial;

  protected SettingSL                          _settings;

  #endregion


  #region Methods

  public override void Awake() {
    base.Awake();

    _entityType        = GameEntityTypes.Upgrade;
    _upgradesContainer = GameObject.Find("_Upgrades").transform;
    if (null != _upgradesContainer) info.transform.parent = _upgradesContainer;
  }

  public override void ResetEntity()
  {
    base.ResetEntity();

    //append abilities
    if (_settings != null && _settings.abilities != null) 
    {
        abilityComponent.AddAbilities(_settings.abilities, true);
    }
  }
  
  public override void Activate() {
    base.Activate();
    if (null != _upgradeOwnerEntity &&
        _upgradeMaterials != null &&
        _upgradeMaterials.Count > 0) {
        Material mat = null;
      if (null != _upgradeOwnerEntity.info.modelRenderers) {
        if (_upgradeOwnerEntity.info.modelRenderers.Length > 0) {
          for (int a = _upgradeOwnerEntity.info.modelRenderers.Length - 1; a >= 0; a--) {
            // A renderer that is a key keeps whatever was loaded for it, even null; only renderers
            // not recorded fall back to their saved default, and a null result leaves the current
            // material.
            if (!_upgradeMaterials.TryGetValue(_upgradeOwnerEntity.info.modelRenderers[a], out mat)) {
              _defaultOwnerMaterial.TryGetValue(_upgradeOwnerEntity.info.modelRenderers[a], out mat);
            }
            if (null != mat) {
              _upgradeOwnerEntity.info.modelRenderers[a].material = mat;
            }
          }
          // With model renderers present, the single renderer below is not touched.
          return;
        }
      }

      if (_upgradeMaterials.TryGetValue(_upgradeOwnerEntity.info.renderer, out mat)) {
        _upgradeOwnerEntity.info.renderer.material = mat;
      }
    }
  }
  
  
  /// <summary>
  /// Empty override: upgrades spawn no entity FX of their own.
  /// </summary>
  public override void SpawnEntityFX(AbilityFXSL entityFXSL) {
    /// not using
  }


  public Boolean EnoughMoney() {
    if (null != _modifierComponent &&
      null != _modifierComponent.currentModifier) {
      float gold = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue;
      // The Gold value is compared as stored: a cost of 100 needs at least 100 gold.
      return gold >= _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue;
      
    }
    return true;
  }

  
  /// <summary>
  /// Restores the materials saved by InitWithOwnerOrType and reparents under _upgradesContainer;
  /// each branch ends in base.Deactivate.
  /// </summary>
  public override void Deactivate() {
    info.transform.parent = _upgradesContainer;
    
    if (null != _upgradeOwnerEntity &&
        _defaultOwnerMaterial != null) {
      Material mat = null;
      if (null != _upgradeOwnerEntity.info.modelRenderers) {
        if (_upgradeOwnerEntity.info.modelRenderers.Length > 0) {
          for (int a = _upgradeOwnerEntity.info.modelRenderers.Length - 1; a >= 0; a--) {
            if (_defaultOwnerMaterial.TryGetValue(_upgradeOwnerEntity.info.modelRenderers[a], out mat)) {
              _upgradeOwnerEntity.info.modelRenderers[a].material = mat;
            }
          }
          base.Deactivate();
          return;
        }
      }
      
      if (_defaultOwnerMaterial.TryGetValue(_upgradeOwnerEntity.info.renderer, out mat)) {
        _upgradeOwnerEntity.info.renderer.material = mat;
      }
    }
    
    base.Deactivate();
  }


  public void InitWithOwnerOrType(GameEntity ownerEntity, Cards type = Cards.None) {
    // A null owner leaves the earlier owner and material maps in place.
    if (null == ownerEntity) {
      return;
    }

    _upgradeOwnerEntity   = ownerEntity;
    // New maps each call, so a later call replaces the earlier snapshot; a renderer listed twice
    // makes Add throw.
    _defaultOwnerMaterial = new Dictionary<Renderer, Material>();
    _upgradeMaterials     = new Dictionary<Renderer, Material>();

    if (null != _upgradeOwnerEntity.info.modelRenderers) {
      if (_upgradeOwnerEntity.info.modelRenderers.Length > 0) {
        for (int a = ownerEntity.info.modelRenderers.Length - 1; a >= 0; a--) {
          _defaultOwnerMaterial.Add(ownerEntity.info.modelRenderers[a], ownerEntity.info.modelRenderers[a].material);
          // Unity names a renderer's instanced material with an " (Instance)" suffix; stripping it
          // gives the asset name used in the path.
          var name = Regex.Replace(ownerEntity.info.modelRenderers[a].material.name, " \\(Instance\\)", string.Empty);
          _upgradeMaterials.Add(
            ownerEntity.info.modelRenderers[a],
            (Material)Resources.Load("Materials/Towers/" + name + "_upgrade" + _upgradeLevel, typeof(Material)));
        }
      }
    }
  }


  #endregion


  #region Accessors

  public int UpgradeLevel {
    get {
      return _upgradeLevel;
    }
    set {
      _upgradeLevel = value;
    }
  }

  
  public GameEntity UpgradeOwnerEntity {
    get {
      return _upgradeOwnerEntity;
    }
  }

  
  public Dictionary<Renderer, Material> UpgradeMaterials {
    get {
      return _upgradeMaterials;
    }
  }
  
  public SettingSL settings {
    set {
      _settings             = value;
    }
  }

  public AbilityFXSL ShootFXSL  {
    get {
      if (_settings.fx != null &&
          _settings.fx.shootFX != null) {
        return _settings.fx.shootFX;
      }

      // A new empty AbilityFXSL is returned rather than null when no shoot FX is set.
      return new AbilityFXSL();
    }
  }

  
  public override AbilityFXSL EntityFXSL {
    get {
      if (_settings.fx != null &&
          _settings.fx.entityFX != null) {
        return _settings.fx.entityFX;
      }

      return new AbilityFXSL();
    }
  }


  public string BulletType {
    get {
      if (_settings == null) {
        // Null when no settings were given.
        return null;
      }

      return _settings.bulletType;
    }
  }


  #endregion
}
