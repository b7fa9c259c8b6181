using System;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;

/// <summary>
/// Detail panel for the selected talent. It shows a copy of the talent's icon, its name,
/// description, price and level requirement, and the buy button that starts the purchase.
/// </summary>
public class TalentDeckController : MonoBehaviour
{
    public GameObject talentIconPrefab;
    TalentMenuController talentMenu;
    TalentItemController icon;
    private UILabel buyGold;
    private UILabel buy;
    private UILabel requiredText;
    private UILabel talentName;
    private UILabel talentDescription;

    public UIButtonWithImageController plusButton;

    public UISprite currSprite;
    public UISprite textBg;

    /// <summary>
    /// Raised after a successful purchase, with the bought talent as sender. It is invoked without
    /// a null check, so at least one handler must be attached; each TalentItemController attaches
    /// one in its Start.
    /// </summary>
    public event EventHandler FreePointsChanged;

    private com.fenbenix.td.model.Talent _activeTalent;
    public com.fenbenix.td.model.Talent ActiveTalent
    {
        get { return _activeTalent; }
        // Before Start the icon is null, so the value is only stored and Start applies it later.
        // Once the icon exists, only non-null talents may be assigned, because UpdateActiveTalent
        // reads value.TalentSL.
        set
        {
            _activeTalent = value;
            UpdateActiveTalent();
            if (null != icon)
            {
                icon.icon.MakePixelPerfect();
            }
        }
    }

    /// <summary>
    /// GameObject.Find only returns active objects, so these labels must be active and uniquely
    /// named when this Awake runs. The menu controller is expected on the grandparent.
    /// </summary>
    public void Awake()
    {
        requiredText = GameObject.Find("requiredText").GetComponent<UILabel>();
        talentName = GameObject.Find("talentName").GetComponent<UILabel>();
        talentDescription = GameObject.Find("talentDescription").GetComponent<UILabel>();
        buyGold = GameObject.Find("BuyGold").GetComponent<UILabel>();
        buy = GameObject.Find("Buy").GetComponent<UILabel>();
        talentMenu = transform.parent.transform.parent.GetComponent<TalentMenuController>();
    }

    public void Start()
    {
        plusButton.Click += new EventHandler(buttonClicked);
        // The TalentItemController sits on a child of the prefab root; that root carries the
        // UICheckbox and the UITweenContainer used below.
        icon = (Instantiate(talentIconPrefab) as GameObject).GetComponentInChildren<TalentItemController>();
        icon.isInDeck = true;
        icon.IsDisabled = true;
        // The checkbox is switched off so the deck copy cannot be toggled as part of the grid's
        // radio group.
        icon.transform.parent.GetComponent<UICheckbox>().enabled = false;
        icon.Talent = _activeTalent;
        // GetComponentInChildren also searches this object, so the icon root ends up parented
        // under this controller.
        icon.transform.parent.transform.parent = GetComponentInChildren<TalentDeckController>().GetComponent<Transform>();
        icon.transform.parent.localScale = new Vector3(1, 1, 1);
        // The position must be set before TweenManagment, which reads it as the tween's start
        // point.
        icon.transform.parent.transform.localPosition = new Vector3(-413, 84, 0);
        TweenManagment();
        if (_activeTalent != null)
        {
           // A currency other than gold or silver leaves the sprite as it was.
           if (_activeTalent.TalentSL.currency == Currency.Gold)
            currSprite.spriteName = "gold";
            else if (_activeTalent.TalentSL.currency == Currency.Silver)
            currSprite.spriteName = "silver";
            buyGold.text = _activeTalent.TalentSL.price.ToString();
        }
        else
        {
            currSprite.spriteName = "gold";
            buyGold.text = "0";
        }
        
        UpdateDeck();
    }
    /// <summary>
    /// Reloads every grid icon's talent from the profile by uniqueName. Status below 1 greys an
    /// icon out, and Level 1 marks it bought. Icons are only ever marked bought here, never
    /// unmarked.
    /// </summary>
    public void OnActivated(object sender, System.EventArgs ar)
    {
        // This loop variable hides the icon field.
        foreach (TalentItemController icon in talentMenu.grid._talentIconsList)
        {
            icon.Talent = ProfileManager.Instance.Profile.Talents[icon.Talent.TalentSL.uniqueName];
            icon.IsDisabled = (icon.Talent.Status < 1) ? true : false;
            if (icon.Talent.Level == 1)
                icon.isBought = true;
        }

        talentMenu.grid.UpdateIcons();
        UpdateDeck();
    }

    private void UpdateActiveTalent()
    {
        if (null != icon)
        {
            icon.disabledIcon = _activeTalent.TalentSL.icon;
            icon.enabledIcon = _activeTalent.TalentSL.icon;
            icon.transform.parent.GetComponent<UITweenContainer>().Play(true);
            UpdateDeck();
        }
    }

    /// <summary>
    /// Rebuilds the panel from _activeTalent. A null talent hides the price and icon and asks the
    /// player to pick one. Level 1 or above shows Bought. Level 0 shows the price. Status 0 locks
    /// the button and shows the required player level. Level 1 and above always leaves the button
    /// disabled, whatever the Status.
    /// </summary>
    private void UpdateDeck()
    {
        
        if (icon != null)
        {
            icon.gameObject.SetActiveRecursively(true);
            icon.isShowIcon = (_activeTalent == null) ? false : true;
            icon.UpdateView();
        }


        // Only the first description entry is read, so every talent needs at least one.
        talentName.text = (_activeTalent == null) ? string.Empty : Localization.instance.Get(_activeTalent.TalentSL.description[0].locKeyDescr);
        talentDescription.text = (_activeTalent == null) ? string.Empty : Localization.instance.Get(_activeTalent.TalentSL.description[0].locKey);


        if (_activeTalent != null)
        {
            currSprite.gameObject.SetActiveRecursively(true);
            if (_activeTalent.TalentSL.currency == Currency.Gold)
            {
                currSprite.spriteName = "gold";
            }
            if (_activeTalent.TalentSL.currency == Currency.Silver)
            {
                currSprite.spriteName = "silver";
            }
        }

        textBg.enabled = true;
        
        if (_activeTalent != null && _activeTalent.Level >= 1)
        {
            currSprite.enabled = false;
            buyGold.text = string.Empty;

            // x -5 centres the caption when no price is shown; -49.5 shifts it left to make room
            // for the price.
            buy.transform.localPosition = new Vector3(-5f, -1f, 0);
            buy.text = Localization.instance.Get("#BOUGHT");
            // Reached only with a non-null icon here, since boughtBg is read without a check.
            icon.boughtBg.enabled = true;
        }
        else if (_activeTalent != null && _activeTalent.Level == 0)
        {
            currSprite.enabled = true;
            buyGold.text =  _activeTalent.TalentSL.price.ToString();
            buy.transform.localPosition = new Vector3(-49.5f, -1f, 0);
            buy.text = Localization.instance.Get("#BUY");
            icon.boughtBg.enabled = false;
        }


        if (_activeTalent != null && _activeTalent.Status == 0)
        {
            UIButtonColor[] colliders = plusButton.GetComponents<UIButtonColor>();
            foreach (UIButtonColor collider in colliders)
            {
                collider.enabled = false;
            }
            plusButton.isEnabled = false;
            // Same tints as the enabled state below, at half alpha.
            buy.color = new Color(255 / 255f, 251 / 255f, 139 / 255f, 0.5f);
            buyGold.color = new Color(255 / 255f, 255 / 255f, 255 / 255f, 0.5f);
        }

        if (_activeTalent != null && _activeTalent.Status > 0 && _activeTalent.Level == 0)
        {
            UIButtonColor[] colliders = plusButton.GetComponents<UIButtonColor>();
            foreach (UIButtonColor collider in colliders)
            {
                collider.enabled = true;
            }
            plusButton.isEnabled = true;
            buy.color = new Color(255 / 255f, 251 / 255f, 139 / 255f, 255 / 255f);
            buyGold.color = new Color(255 / 255f, 255 / 255f, 255 / 255f, 255 / 255f); 
        }

        if (_activeTalent != null && _activeTalent.Level >= 1)
        {
            UIButtonColor[] colliders = plusButton.GetComponents<UIButtonColor>();
            foreach (UIButtonColor collider in colliders)
            {
                collider.enabled = false;
            }
            plusButton.isEnabled = false;
        }

        if (_activeTalent != null && (_activeTalent.Level == 0 || _activeTalent.Status == 0))
        {
            if (_activeTalent.Status == 0)
            {
                requiredText.text = Localization.instance.Get("#REQUIRED") + " " + _activeTalent.TalentSL.minPlayerLevel;
            }
            else
            {
                requiredText.text = string.Empty; 
            }
        }
        else
        {
            requiredText.text = string.Empty;
        }

        if (_activeTalent == null)
        {
            UIButtonColor[] colliders = plusButton.GetComponents<UIButtonColor>();
            foreach (UIButtonColor collider in colliders)
            {
                collider.enabled = false;
            }
            if (icon != null)
            {
                icon.gameObject.SetActiveRecursively(false);
            }
            plusButton.isEnabled = false;
            buyGold.text = string.Empty;

            textBg.enabled = false;
            currSprite.gameObject.SetActiveRecursively(false);
            buy.transform.localPosition = new Vector3(-5f, -1f, 0);
            buy.text = Localization.instance.Get("#CHECK_TALENT");
        }
    }

    /// <summary>
    /// Only clicks from the object named PlusButton are handled. When the shop is open, a talent
    /// box with the talent's data is shown; otherwise a plain titled box quotes the talent's name.
    /// A price equal to the balance is allowed; only a larger price shows the not-enough box, which
    /// has no callback.
    /// </summary>
    private void buttonClicked(object sender, EventArgs e)
    {
        if ((sender as UIButtonWithImageController).name.ToString() == "PlusButton")
        {
            if (ProfileManager.Instance.Profile.ShopOpened())
            {
                if (_activeTalent.TalentSL.currency == Currency.Gold)
                {
                    if (_activeTalent.TalentSL.price > ProfileManager.Instance.Profile.Gold)
                    {
                        // Not enough gold
                        MessageBoxManager.Instance.ShowTalentBox(Localization.instance.Get("#NOT_ENOUGHT_GOLD"),
                            null,_activeTalent.TalentSL,null, Localization.instance.Get("#OK"), null);
                    }
                    else
                    {
                        // Confirm buying
                        MessageBoxManager.Instance.ShowTalentBox(
                            Localization.instance.Get("#TALENTS_CONFIRM"),
                            TalentBuy_ReturnResult, _activeTalent.TalentSL, Localization.instance.Get("#CANCEL"), null,
                            Localization.instance.Get("#YES"));
                    }
                }

                if (_activeTalent.TalentSL.currency == Currency.Silver)
                {
                    if (_activeTalent.TalentSL.price > ProfileManager.Instance.Profile.Silver)
                    {
                        // Not enough silver
                        MessageBoxManager.Instance.ShowTalentBox(Localization.instance.Get("#NOT_ENOUGHT_SILVER"),
                            null, _activeTalent.TalentSL, null, Localization.instance.Get("#OK"), null);
                    }
                    else
                    {
                        // Confirm buying
                        MessageBoxManager.Instance.ShowTalentBox(
                            Localization.instance.Get("#TALENTS_CONFIRM"),
                            TalentBuy_ReturnResult, _activeTalent.TalentSL, Localization.instance.Get("#CANCEL"), null,
                            Localization.instance.Get("#YES"));
                    }
                }

            }
            else
            {
                if (_activeTalent.TalentSL.currency == Currency.Gold)
                {
                    if (_activeTalent.TalentSL.price > ProfileManager.Instance.Profile.Gold)
                    {
                        // Not enough gold
                        string body = Localization.instance.Get("#NOT_ENOUGHT_GOLD") + " \'" +
                        Localization.instance.Get(_activeTalent.TalentSL.description[0].locKeyDescr) + "\'";

                        MessageBoxManager.Instance.Show(Localization.instance.Get("#TALENTS_TITLE"), body,
                            null, Localization.instance.Get("#CANCEL"), null, null);
                    }
                    else
                    {
                        // Confirm buying
                        string body =
                                Localization.instance.Get("#TALENTS_CONFIRM") + " \'" +
                                Localization.instance.Get(_activeTalent.TalentSL.description[0].locKeyDescr) + "\'?";

                        MessageBoxManager.Instance.Show(
                            Localization.instance.Get("#TALENTS_TITLE"),
                            body,
                            Localization.instance.Get("#CANCEL"), null,
                            Localization.instance.Get("#YES"),
                            TalentBuy_ReturnResult, true);
                    }

                }

                if (_activeTalent.TalentSL.currency == Currency.Silver)
                {
                    if (_activeTalent.TalentSL.price > ProfileManager.Instance.Profile.Silver)
                    {
                        // Not enough silver
                        string body = Localization.instance.Get("#NOT_ENOUGHT_SILVER") + " \'" +
                        Localization.instance.Get(_activeTalent.TalentSL.description[0].locKeyDescr) + "\'";
                        MessageBoxManager.Instance.Show(Localization.instance.Get("#TALENTS_TITLE"), body,
                            null, Localization.instance.Get("#CANCEL"), null, null);
                    }
                    else
                    {
                        // Confirm buying
                        string body =
                              Localization.instance.Get("#TALENTS_CONFIRM") + " \'" +
                              Localization.instance.Get(_activeTalent.TalentSL.description[0].locKeyDescr) + "\'?";

                        MessageBoxManager.Instance.Show(
                            Localization.instance.Get("#TALENTS_TITLE"),
                            body,
                            Localization.instance.Get("#CANCEL"), null,
                            Localization.instance.Get("#YES"),
                            TalentBuy_ReturnResult, true);
                    }
                }
            }
        }
    }

    private void TalentBuy_ReturnResult(object sender, ResultEventArgs e)
    {

        // Only a click reported as ButtonRight starts the purchase; any other button closes the
        // dialog without buying.
        switch (e.ClikedButton)
        {
            case "ButtonRight":
                ProfileManager.Instance.BuyTalent(_activeTalent).Done += new TransactionDelegate(BuyTalent_Done);
                break;
        }
    }

    /// <summary>
    /// A failed transaction leaves the talent and the view unchanged.
    /// </summary>
    private void BuyTalent_Done(ITransaction sender)
    {
        if (sender.Error != null) return;
        
        // Level is set locally before UpdateDeck so the panel switches to Bought straight away.
        _activeTalent.Level = 1;
        icon.transform.parent.GetComponent<UITweenContainer>().Play(true);
        AudioManager.Instance.PlayGUISound("Booster");
        icon.Talent = _activeTalent;
        FreePointsChanged(_activeTalent, EventArgs.Empty);
        UpdateDeck();

        TutorialManager tutor = TutorialManager.Instance;
        // The tutorial is notified only while it is shown.
        if (tutor.isShown)
        {
            tutor.OnTrigger(TutorialTrigger.PressButton, "TalentsBuyButton");
        }
    }
    private void TalentNotEnoughMoney_ReturnResult(object sender, ResultEventArgs e)
    {
        // ButtonRight opens the shop panel and, once that panel starts activating, its Money tab.
        switch (e.ClikedButton)
        {
            case "ButtonRight":
                talentMenu.pan.Manager.StartSetCurrentPanel("ShopPanel");
                talentMenu.pan.Manager.NextPanel.EventStartActivating += new EventHandler(HandleEventStartActivating);
                break;
        }
    }

    private void HandleEventStartActivating(object sender, System.EventArgs e)
    {
        talentMenu.pan.Manager.CurrentPanel.GetComponent<ShopPanelController>().shopTabControl.panelManager.StartSetCurrentPanel("Money");
        // Removing a freshly built delegate works because delegate equality compares target and
        // method. This makes the handler run once.
        talentMenu.pan.Manager.CurrentPanel.EventStartActivating -= new EventHandler(HandleEventStartActivating);
    }

    /// <summary>
    /// Requires at least two vector3Tweens. Tween 1 moves the icon root from its current local
    /// position right and down by about 0.15 of the background's scale. For example, a 100×100 bg
    /// at (-413, 84) tweens to about (-398, 69).
    /// </summary>
    void TweenManagment()
    {
        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[0].target = icon.transform.parent.gameObject;
        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[1].target = icon.transform.parent.gameObject;
        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[1].from.x = icon.transform.parent.transform.localPosition.x;
        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[1].from.y = icon.transform.parent.transform.localPosition.y;
        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[1].from.z = icon.transform.parent.transform.localPosition.z;
        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[1].to.x = icon.transform.parent.transform.localPosition.x + icon.bg.transform.localScale.x * 0.14999998f;
        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[1].to.y = icon.transform.parent.transform.localPosition.y - icon.bg.transform.localScale.y * 0.14999998f;
        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[1].to.z = icon.transform.parent.transform.localPosition.z;
        icon.transform.parent.GetComponent<UITweenContainer>().Play(true);
    }
}
