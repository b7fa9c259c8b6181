/*
 * An enchant entity puts the abilities and stat modifier from its settings onto one IEnchantable
 * target, counts a cooldown while the game is in Play, and takes itself off a BaseShooter target
 * when the cooldown ends. WarmUp looks the settings up by the enchant type's name, so enchantType
 * must be set first. ApplyEnchant uses those settings, and UnapplyEnchant or RemoveEnchant reverse
 * them. _targetEntity links the two sides: it is set on apply and cleared by Deactivate, and
 * Update does nothing while it is null.
 */
using UnityEngine;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enchants;
using com.fenbenix.td.utils.pool;

public class BaseEnchantEntity : GameEntity, IReusable {
  #region Properties
  protected IEnchantable _targetEntity;
  protected Cards        _enchantType;
  protected Transform    _enchantsContainer;

  protected float        _cooldownTimer;
  /// <summary>
  /// Seconds one application lasts, read from the Cooldown field in WarmUp; _cooldownTimer counts
  /// up from 0 toward it after each successful ApplyEnchant.
  /// </summary>
  protected float        _cooldownTime;

  #endregion

  private UISprite       _enchantIconSprite;
  

  private bool           _blinking;
  private UITweenContainer _blinkTween;
  /// <summary>
  /// Blinking starts once the time left drops to this many seconds: with a 10 s cooldown, Update
  /// starts the blink tween when the timer reaches 7 s, and the _blinking flag keeps it from
  /// restarting every frame.
  /// </summary>
  public  float          blinkCooldownTime = 3f;
  #region Methods

  public override void Awake() {
    base.Awake();

    _entityType        = GameEntityTypes.Enchant;
    _enchantsContainer = GameObject.Find("_Enchants").transform;
    _enchantIconSprite = SearchForGameObject(info.transform, "EnchantIconSprite").GetComponent<UISprite>();
    
    _blinkTween = GetComponent<UITweenContainer>();
  }

  public override void WarmUp() {
    base.WarmUp();
   
    GameEntitiesSL geContainer = ResourceManager.Instance.Enchants;
    
    // Settings are keyed by the type's name string, so an unset type finds nothing and
    // ApplyEnchant later returns false.
    _geEntitySL = geContainer.GetEntityWithName(_enchantType.ToString());
    if (_geEntitySL != null && _geEntitySL.setting != null) {
      if (null != modifierComponent &&
          _geEntitySL.setting.modifier != null) {
        // The enchant's own modifier component gets the settings' fields, which is where
        // EnoughMoney reads the Gold cost and the next lines read Cooldown.
        modifierComponent.ApplyModifier(new Modifier(_geEntitySL.setting.modifier.fields), true);
      }

      if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Cooldown)) {
        _cooldownTime = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Cooldown).modValue;
      }
    } else {
      com.fenbenix.td.utils.Logger.LogError("ERROR: No settings for enchant " + _enchantType + " inside enchant.xml");
    }
  }

  
  public override void Update() {
    base.Update();
    
    // Outside the Play state the timer does not advance, so pauses do not use up the cooldown.
    if (GameManager.Instance.currentGameState != GameStates.Play || _targetEntity == null) {
      return;
    }

    _cooldownTimer += Time.deltaTime;
    /// blinking
    if (blinkCooldownTime >= _cooldownTime - _cooldownTimer && _targetEntity != null && _targetEntity is BaseShooter) {
      if (null != _enchantIconSprite && !_blinking) {
        _blinking = true;
        if (null != _blinkTween) _blinkTween.Play(false);
      }
    }
    
    // Only BaseShooter targets expire by time; other targets keep the enchant until it is removed
    // or replaced.
    if (_cooldownTimer >= _cooldownTime && _targetEntity != null && _targetEntity is BaseShooter) {
      RemoveEnchant(true);
    }
  }

  
  /// <summary>
  /// Compares player gold with this enchant's gold cost (its Gold, a negative value); with no
  /// modifier the enchant counts as free.
  /// </summary>
  public bool EnoughMoney() {
    if (null != _modifierComponent &&
        null != _modifierComponent.currentModifier) {
      float gold = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue;
     // Example: a Gold field of -50 needs the player's gold, read from the GameManager's modifier,
     // to be at least 50. Nothing is deducted here.
     return gold >= Mathf.Abs(_modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue);
      
    }
    return true;
  }

  
  /// <summary>
  /// When byCooldown is false, a deep copy of the enchant's modifier, reduced by a Gold field of
  /// Constants.SALE_TOWER_PERCENT, is unapplied from the GameManager's modifier component, the one
  /// holding the player's gold. Both paths then undo the enchant on the target and deactivate.
  /// </summary>
  public void RemoveEnchant(bool byCooldown) {
    if (!byCooldown) {
      if (null != _modifierComponent && null != _modifierComponent.currentModifier) {
        Modifier modCopy = modifierComponent.currentModifier.DeepCopy();
        // subtract on copy(otherwise we change source's settings!)
        Modifier modRemove = new Modifier();
        ModifierField field = new ModifierField {modType = ModifierFieldTypes.Gold, modValue = Constants.SALE_TOWER_PERCENT, isApplyToDefault = true};
        modRemove.AddField(field);
 
        modCopy -= modRemove;
        /// unapply mod
        if (null != modCopy) {
            GameManager.Instance.modifierComponent.UnapplyModifier(modCopy);
        }
      }
    }
        
    /// remove enchant from target
    if (null != _targetEntity.appliedEnchant) {
      // UnapplyEnchant returns false without changes while the target still reports it can take
      // that enchant.
      _targetEntity.appliedEnchant.UnapplyEnchant(_targetEntity);
    }

    Deactivate();
  }


  public override void Deactivate() {
    info.transform.parent = _enchantsContainer;
    _targetEntity = null;
    
    base.Deactivate();
  }


  /// <summary>
  /// Checks run in order: null target, the target's own acceptance, then gold; any failure returns
  /// false before anything on the target changes.
  /// </summary>
  public bool ApplyEnchant(IEnchantable targetGameEntity) {
    if (targetGameEntity == null) {
      return false;
    }

    if (!targetGameEntity.AbleToApplyEnchant(this)) {
      return false;
    }

    if (!EnoughMoney()) {
      return false;
    }

    if (null != targetGameEntity.appliedEnchant) {
      // need to restore stats and delete abilities.
      targetGameEntity.appliedEnchant.UnapplyEnchant(targetGameEntity);
    }
    
    /// get entity with same type from ResourceManager
    if (_geEntitySL != null && _geEntitySL.setting != null) {
      if (_geEntitySL.setting.abilities != null) {
        foreach (var v in _geEntitySL.setting.abilities) {
          // An ability type the target already has is skipped, so it is not doubled;
          // UnapplyEnchant later removes only abilities marked IsEnchanting.
          if (targetGameEntity.abilityComponent.GetAbilityWithType(v.settings.abilityType) != null) {
            continue;
          }
          targetGameEntity.abilityComponent.AddAbility(v);
        }
      }
      
      if (_geEntitySL.setting.modifier != null) {
        Modifier mod = new Modifier(_geEntitySL.setting.modifier.CloneFields());
        mod.parentComponent = targetGameEntity.modifierComponent;
        // A stat's saved default bounds it; the enchant widens the bound first, as a rune does.
        targetGameEntity.modifierComponent.EnlargeModifier(mod);
        targetGameEntity.modifierComponent.ApplyModifier(mod, false);
      }

      targetGameEntity.appliedEnchant = this;
      _targetEntity = targetGameEntity;
      if (null != _enchantIconSprite) {
        _enchantIconSprite.spriteName = _enchantType.ToString();
      }
      
      GameEntity fx = Library.instance.GetSessionFXObjectByName("enchant_apply_fx");
      fx.info.transform.position = targetGameEntity.info.transform.position;
      AutoDestroyer ad = fx.AddAutoDestroyer();
      ad.InitWithGameManager();
      ad.SetDelay = 3.0f;
      ad.Run();
      _cooldownTimer = 0;
      _blinking = false;
      
      return true;
    }

    return false;
  }


  public bool UnapplyEnchant(IEnchantable targetGameEntity) {
    if (targetGameEntity == null) {
      return false;
    }
    
    if (targetGameEntity.AbleToApplyEnchant(this)) {
      return false;
    }
    
    /// get entity with same type from ResourceManager
    if (_geEntitySL != null && _geEntitySL.setting != null) {
      if (_geEntitySL.setting.abilities != null) {
        foreach (var v in _geEntitySL.setting.abilities) {
          IAbility ability = targetGameEntity.abilityComponent.GetAbilityWithType(v.settings.abilityType);
          if (ability != null && ability.IsEnchanting) {
            targetGameEntity.abilityComponent.RemoveAbility(ability);
          }
        }
      }
      
      if (_geEntitySL.setting.modifier != null) {
        Modifier mod = new Modifier(_geEntitySL.setting.modifier.CloneFields());
        targetGameEntity.modifierComponent.UnapplyModifier(mod);
      }
      
      targetGameEntity.appliedEnchant = null;
      _targetEntity = null;
      Deactivate();
      return true;
    }

    return false;
  }

  #endregion


  #region Accessors

  public Cards enchantType {
    get {
      return _enchantType;
    }
    set {
      _enchantType = value;
    }
  }


  #endregion
}
