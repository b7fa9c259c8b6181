/*
 * Drives the tower context menu's sell and upgrade buttons for the tower in alteringTower, which
 * must be assigned from outside before InitPanel runs. Awake finds the child widgets and
 * subscribes to GameManager state and modifier-field events. InitPanel sets prices, affordability
 * and the max-level layout when the menu opens. Later Gold changes go through
 * ModFieldValueHasChanged into UpdateAvailableCards, which keeps the upgrade button in step with
 * the player's money. The two button handlers act on the tower, refresh the labels and hand
 * control back to GameManager by changing the play state.
 */
using com.fenbenix.td.affecting;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.utils;
using UnityEngine;

public class SessionTowerMenuUIPanelController : Mediator
{
    /// <summary>
    /// Captured from the panel's transform in Awake and restored by GameStateHasChanged, so any
    /// movement of the menu is undone when an upgrade or sale starts.
    /// </summary>
    public Vector3 startPosition;

    public Vector3 _offsetCard = new Vector3(64,0,0);

    [HideInInspector]
    public BaseTowerEntity alteringTower;


    private UIButtonMessage _sellButton;

    private UISprite _sellIcon;

    private UILabel _sellPrice;

    private UIButtonMessage _upgradeButton;

    private Collider _upgradeButtonCollider;

    private Color _defaultUpgradePriceColor = Color.white;

    private UILabel _upgradePrice;
    private UILabel _upgradeMax;

    private Color _defaultIconColor = Color.white;

    private UIButton _friendButton;

    private UISprite _upgradeBackgroundSprite;

    private AutoTweener _splash;

    private UITweenContainer _tweenContainer;

    private UISprite _lockSprite;

    public override void Awake() {
        // Handlers are registered before any tower is set, so a Gold change can arrive first;
        // UpdateAvailableCards returns early while alteringTower is null.
        base.Awake();

        GameManager.Instance.onStateChanged += GameStateHasChanged;
        GameManager.Instance.onModFieldValueChanged += ModFieldValueHasChanged;

        startPosition = info.transform.position;
        _tweenContainer = info.gameObject.GetComponent<UITweenContainer>();

        _sellButton = SearchForGameObject(info.transform, "SellButton").GetComponent<UIButtonMessage>();
        
        _lockSprite = SearchForGameObject(info.transform, "LockSprite").GetComponent<UISprite>();
        if (null != _lockSprite)
        {
            _lockSprite.enabled = false;
        }
        
        if (null != _sellButton) {
            _sellPrice = _sellButton.transform.Find("SellLabel").GetComponent<UILabel>();
            _sellIcon = _sellButton.transform.Find("Icon").GetComponent<UISprite>();
        }

        _upgradeButton = SearchForGameObject(info.transform, "UpgradeButton").GetComponent<UIButtonMessage>();

        if (null != _upgradeButton) {
            _upgradeButtonCollider = _upgradeButton.gameObject.GetComponent<Collider>();
            _upgradePrice = _upgradeButton.transform.Find("UpgradeLabel").GetComponent<UILabel>();
            _upgradeMax = _upgradeButton.transform.Find("MaxLabel").GetComponent<UILabel>();
            _upgradeBackgroundSprite = _upgradeButton.transform.Find("IconX2").GetComponent<UISprite>();

            // The designer-set colours are saved before anything dims them, because DarkIconSprite
            // rebuilds both the normal and the dimmed look from these values.
            _defaultUpgradePriceColor = _upgradePrice.color;
            _defaultIconColor = _upgradeBackgroundSprite.color;
        }
        _splash = SearchForGameObject(info.transform, "Splash").GetComponentInChildren<AutoTweener>();
    }

    private void OnDestroy() {
        if (GameManager.Exists) {
            GameManager.Instance.onStateChanged -= GameStateHasChanged;
            GameManager.Instance.onModFieldValueChanged -= ModFieldValueHasChanged;
        }
    }

    public void InitPanel() {
        if (null != alteringTower) {
            // Update sales label
            var saleModifier = alteringTower.GetSaleModifier();
            if (null != saleModifier && null != _sellPrice && saleModifier.HasModifierField(ModifierFieldTypes.Gold)) {
                // The Gold value is truncated to int before its sign is dropped, e.g. a modValue
                // of -75.6 becomes -75 and is shown as 75.
                _sellPrice.text = Mathf.Abs((int)saleModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue).ToString();
            }

            var upgradeTower = alteringTower.GetNextUpgrade();
            // On awake button need update label and icon
            _upgradeButton.enabled = false;
            _upgradeButton.enabled = true;

            // With a next upgrade, the price, background and collider follow its Gold cost.
            // Without one, the collider stays off and the price is blanked.
            if (null != upgradeTower) {         

                Modifier upgradeModifier = upgradeTower.modifierComponent.currentModifier;
                if (upgradeModifier.HasModifierField(ModifierFieldTypes.Gold)) {
                    float price = Mathf.Abs(upgradeModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue);

                    _upgradePrice.text = System.Convert.ToString(Mathf.Abs(price));
                    // Compares the player's Gold field on GameManager with the cost, e.g. cost 150
                    // with 120 gold leaves the collider off and the icon and label dimmed.
                    if (GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue >= price) {
                        _upgradeButtonCollider.enabled = true;

                        DarkIconSprite(false);
                    } else {
                        _upgradeButtonCollider.enabled = false;

                        DarkIconSprite(true);
                    }
                } else {
                    if (upgradeModifier.HasModifierField(ModifierFieldTypes.Gold)) {
                        _upgradePrice.text = string.Empty;
                    }
                    Logger.LogWarning("WARNING: No upgrade cost for shooter " + alteringTower.shooter.info.transform.name);
                }

                _upgradeMax.enabled = false;
                _upgradePrice.enabled = true;
                _upgradeBackgroundSprite.enabled = true;
                // The background art depends only on the sign of UpgradeLevel: a negative level
                // picks Tower_menu_x2, zero or above picks Tower_menu_x4. The same rule is
                // repeated in UpgradeButtonHandler and UpdateAvailableCards.
                if (alteringTower.UpgradeLevel < 0)
                    _upgradeBackgroundSprite.spriteName = "Tower_menu_x2";
                else
                    _upgradeBackgroundSprite.spriteName = "Tower_menu_x4";
            } else {
                // At max level the MAX label replaces the price and the button component is
                // disabled too. Otherwise the price label stays enabled but empty and only the
                // collider blocks clicks.
                if (alteringTower.IsMaxUpgradeLevel()) {
                    _upgradeButtonCollider.enabled = false;
                    _upgradeMax.enabled = true;
                    _upgradeButton.enabled = false;
                    _upgradePrice.enabled = false;
                } else { 
                    _upgradeMax.enabled = false;
                    _upgradeButtonCollider.enabled = false; 
                    _upgradePrice.enabled = true;
                }

                _upgradePrice.text = string.Empty;
                _upgradeBackgroundSprite.enabled = false;
            }

            // On a boss level that blocks building, selling is locked: the button and its collider
            // are disabled and the lock sprite replaces the sell icon and price.
            if (LevelManager.Instance.CurrentLevel.LevelSL.IsBossLevel && LevelManager.Instance.CurrentLevel.LevelSL.blockBuild) {
                _sellButton.enabled = false;
                _sellButton.collider.enabled = false;
                DarkSellIconSprite(true);
            }

            _tweenContainer.Play(false);
        }
    }

    /// <summary>
    /// Hands the sale to GameManager through the SellTower play state, passing the tower in the
    /// event args, then drops the reference so this panel no longer acts on the sold tower.
    /// </summary>
    public void SellTowerButtonHandler() {
        if (null != alteringTower) {
            GameManager.Instance.SetPlayState(GamePlayStates.SellTower, new EntitySelectedEventArgs(alteringTower));
            alteringTower = null;

            AudioManager.Instance.PlayGUISound("Click_Arrow");
        }
    }

    /// <summary>
    /// The tower is upgraded first, so every later read of UpgradeLevel and IsMaxUpgradeLevel here
    /// sees the new level.
    /// </summary>
    public void UpgradeButtonHandler() {
        if (null != alteringTower) {
            alteringTower.UpgradeTower();

            if (GameManager.Instance.SessionState != null)
            {
                if (alteringTower.CardItem != null)
                {
                    // The session records UpgradeLevel + 1 read after the upgrade, e.g. a tower
                    // now at level 0 is recorded as 1. The call needs both a session state and a
                    // card item.
                    GameManager.Instance.SessionState.UpgradeTower(
                        alteringTower.CardItem.Key.ToString(),
                        alteringTower.UpgradeLevel + 1); 
                }
            }

            // Remove upgrade button if max level for the tower
            if (alteringTower.IsMaxUpgradeLevel()) {
                // Below max level only the background is refreshed here. The price and
                // affordability for the next step are left as they were until UpdateAvailableCards
                // runs on a Gold change.
                _upgradeButtonCollider.enabled = false;
                _upgradeMax.enabled = true;
                _upgradePrice.enabled = false;
                _upgradeBackgroundSprite.enabled = false;
            } else {
                _upgradeBackgroundSprite.enabled = true;
                if (alteringTower.UpgradeLevel < 0)
                    _upgradeBackgroundSprite.spriteName = "Tower_menu_x2";
                else
                    _upgradeBackgroundSprite.spriteName = "Tower_menu_x4";
            }

            // Update sales label
            var saleModifier = alteringTower.GetSaleModifier();
            if (null != saleModifier && null != _sellPrice && saleModifier.HasModifierField(ModifierFieldTypes.Gold)) {
                _sellPrice.text =
                    Mathf.Abs(saleModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue).ToString();
            }

            GameManager.Instance.SetPlayState(GamePlayStates.None, System.EventArgs.Empty);

            AudioManager.Instance.PlayGUISound("Click_Arrow");
        }
    }

    #region Event handlers
    private void GameStateHasChanged(object state, System.EventArgs e) {
        // The play state arrives boxed in the sender and is unboxed as int, so it must be a boxed
        // int or int-based enum value or the unboxing throws InvalidCastException.
        var playState = (GamePlayStates)(int)state;
        if (playState == GamePlayStates.UpgradeTower
            || playState == GamePlayStates.SellTower) {
            transform.position = startPosition;
        }
    }

    
    private void ModFieldValueHasChanged(object sender, System.EventArgs e) {
        // The args are cast directly, so this throws if the event carries any other EventArgs
        // type. Only Gold field changes go on, passing the field's new value as the money to
        // compare against.
        var field = ((ModifierFieldChangeEventArgs)e).field;
        if (null != field && field.modType == ModifierFieldTypes.Gold) {
            UpdateAvailableCards(field.modValue);
        }
    }
    #endregion

    #region Helper methods
    /// <summary>
    /// Example: cost 200 with gold rising from 180 to 210 finds the collider off, so the splash
    /// plays once, the collider turns on and the label reads 200. Later gold changes that stay
    /// affordable do not replay the splash. The price shown here is truncated to int.
    /// </summary>
    protected void UpdateAvailableCards(float money) {
        if (null != alteringTower) {
            var upgradeTower = alteringTower.GetNextUpgrade();
            if (null != upgradeTower && !alteringTower.IsMaxUpgradeLevel()) {
                Modifier upgradeModifier = upgradeTower.modifierComponent.currentModifier;
                if (upgradeModifier.HasModifierField(ModifierFieldTypes.Gold)) {
                    float price = Mathf.Abs(upgradeModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue);
                    if (price <= money) {
                        if (!_upgradeButtonCollider.enabled && null != _splash) {
                            _splash.Play(true);
                        }
                        _upgradeButtonCollider.enabled = true;
                        _upgradePrice.text = ((int)price).ToString();

                        DarkIconSprite(false);
                    } else {
                        _upgradeButtonCollider.enabled = false;
                        _upgradePrice.text = ((int)price).ToString();

                        DarkIconSprite(true);
                    }

                    _upgradeBackgroundSprite.enabled = true;
                    if (alteringTower.UpgradeLevel < 0)
                        _upgradeBackgroundSprite.spriteName = "Tower_menu_x2";
                    else
                        _upgradeBackgroundSprite.spriteName = "Tower_menu_x4";

                    _upgradePrice.enabled = true;
                }
            } else {
                // No next upgrade, or already at max level: the button becomes unclickable and
                // both the price and the background are hidden.
                _upgradeButtonCollider.enabled = false;
                _upgradePrice.enabled = false;
                _upgradeBackgroundSprite.enabled = false;
            }
        }
    }

    private void DarkIconSprite(bool dark) {
        // Both colours restart from the saved defaults on each call. Dimming halves red, green and
        // blue of the background but only red and green of the label, so a white label becomes
        // (0.5, 0.5, 1).
        Color tempBackgroundColor = _defaultIconColor;
        Color tempLabelColor = _defaultUpgradePriceColor;

        if(dark) {
            tempBackgroundColor.r *= 0.5f;
            tempBackgroundColor.g *= 0.5f;
            tempBackgroundColor.b *= 0.5f;

            tempLabelColor.r *= 0.5f;
            tempLabelColor.g *= 0.5f;
        }
        _upgradeBackgroundSprite.color = tempBackgroundColor;
        _upgradePrice.color = tempLabelColor;
    }

    private void DarkSellIconSprite(bool dark)
    {
        // The locked state hides the sell icon and price and shows the lock sprite; the unlocked
        // state reverses all three.
        if (dark)
        {
            _sellIcon.enabled = false;
            _lockSprite.enabled = true;
            _sellPrice.enabled = false;
        }
        else 
        {
            _sellIcon.enabled = true;
            _sellPrice.enabled = true;
            _lockSprite.enabled = false;
        }
    }

    #endregion // Helper methods

}
