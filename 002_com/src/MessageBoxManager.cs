using System;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.talents;
using UnityEngine;

/// <summary>
/// Creates the game's dialogs from their prefabs under this object: message boxes (three buttons
/// named "ButtonLeft", "ButtonCenter", "ButtonRight"; a button with null text is hidden), the
/// trade and talent boxes, the login and settings dialogs, and the wait message.
/// </summary>
public class MessageBoxManager : MonoBehaviour
{
    public static MessageBoxManager Instance { get; private set; }

    public GameObject messageBoxPrefab;
    public GameObject tradeDialogPrefab;
    public GameObject loginDialogPrefab;
    public GameObject settingsPrefab;
    public GameObject waitPrefab;
    /// <summary>
    /// Background colour of a button made red by SetRedButtonMSBox (a warning such as Exit).
    /// </summary>
    public Color redButtonColor = new Color(0.8f, 0.15f, 0.1f, 1f);

    /// <summary>
    /// Raised when the settings dialog closes (it calls OnCloseEvent).
    /// </summary>
    public event EventHandler onClose;

    private readonly Dictionary<int, MessageBoxController> _boxes = new Dictionary<int, MessageBoxController>();
    private int _lastId;
    private GameObject _wait;

    public bool WaitShowing
    {
        get { return _wait != null; }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) {
            Instance = null;
        }
    }

    public int Show(string caption, string message, string leftText, string centerText)
    {
        return Show(caption, message, leftText, centerText, null, null, false);
    }

    public int Show(string caption, string message, string leftText, string centerText, string rightText)
    {
        return Show(caption, message, leftText, centerText, rightText, null, false);
    }

    public int Show(string caption, string message, string leftText, string centerText, string rightText,
        EventHandler<ResultEventArgs> returnResult)
    {
        return Show(caption, message, leftText, centerText, rightText, returnResult, false);
    }

    /// <summary>
    /// Shows a message box and returns its id (for SetRedButtonMSBox). The callback gets the name
    /// of the clicked button. With showCenterInfoLabel the message text is centred in the box;
    /// otherwise it keeps the prefab's alignment.
    /// </summary>
    public int Show(string caption, string message, string leftText, string centerText, string rightText,
        EventHandler<ResultEventArgs> returnResult, bool showCenterInfoLabel)
    {
        MessageBoxController box = CreateBox<MessageBoxController>(messageBoxPrefab);
        if (box == null) {
            return -1;
        }
        SetTexts(box, caption, message, leftText, centerText, rightText);
        if (showCenterInfoLabel) {
            box.messageLabel.pivot = UIWidget.Pivot.Center;
        }
        return Register(box, returnResult);
    }

    /// <summary>
    /// Shows a talent purchase box: the talent's icon and name, its price, and the message.
    /// The talent is the result's Content.
    /// </summary>
    public int ShowTalentBox(string message, EventHandler<ResultEventArgs> returnResult, TalentSL talent,
        string leftText, string centerText, string rightText)
    {
        TradeDialogController box = CreateBox<TradeDialogController>(tradeDialogPrefab);
        if (box == null) {
            return -1;
        }
        string talentName = talent != null && talent.description != null && talent.description.Length > 0
            ? Localization.instance.Get(talent.description[0].locKeyDescr) : string.Empty;
        SetTexts(box, Localization.instance.Get("#TALENTS_TITLE"), message, leftText, centerText, rightText);
        if (talent != null) {
            SetTradeFields(box, talent.icon, talentName, talent.price, talent.currency);
        }
        box.ContentObject = talent;
        box.IsModal = true;
        ArrangeTrade(box);
        return Register(box, returnResult);
    }

    /// <summary>
    /// Shows the buy or sell dialog of a card. With a buy callback the card's shop price is
    /// checked against the player's money: if it is enough the dialog offers to buy (the buy
    /// callback gets "ButtonRight" for yes), else it tells so and offers the shop (the
    /// not-enough callback gets "ButtonRight"). With only a sell callback it offers to sell the
    /// card for its sell price.
    /// </summary>
    public int ShowTradeDialog(Card card, EventHandler<ResultEventArgs> buyResult,
        EventHandler<ResultEventArgs> sellResult, EventHandler<ResultEventArgs> notEnoughMoneyResult)
    {
        TradeDialogController box = CreateBox<TradeDialogController>(tradeDialogPrefab);
        if (box == null) {
            return -1;
        }
        EventHandler<ResultEventArgs> returnResult;
        string cardName = card != null ? card.Params.Title : string.Empty;
        string cardIcon = card != null ? card.Params.SpriteKeyWithEvol : null;
        if (buyResult != null) {
            int price = card.Params.PriceInShop;
            Currency currency = card.Params.CurrencyInShop;
            if (HasMoney(price, currency)) {
                SetTexts(box, Localization.instance.Get("#SHOPPANEL"), Localization.instance.Get("#BUY") + "?",
                    Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#BUY"));
                returnResult = buyResult;
            }
            else {
                string key = currency == Currency.Silver ? "#NOT_ENOUGHT_SILVER" : "#NOT_ENOUGHT_GOLD";
                SetTexts(box, Localization.instance.Get("#SHOPPANEL"), Localization.instance.Get(key),
                    Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#SHOP"));
                returnResult = notEnoughMoneyResult;
            }
            SetTradeFields(box, cardIcon, cardName, price, currency);
        }
        else {
            SetTexts(box, Localization.instance.Get("#SHOPPANEL"), Localization.instance.Get("#SELL") + "?",
                Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#SELL"));
            // A card is always sold for silver.
            SetTradeFields(box, cardIcon, cardName, card != null ? card.Params.SellPriceInShop : 0, Currency.Silver);
            returnResult = sellResult;
        }
        box.ContentObject = card;
        ArrangeTrade(box);
        return Register(box, returnResult);
    }

    /// <summary>
    /// Shows the nickname dialog; the callback runs once the server has accepted the name.
    /// </summary>
    public void ShowLoginDialog(EventHandler confirm)
    {
        if (loginDialogPrefab == null) {
            Debug.LogWarning("MessageBoxManager: no login dialog prefab");
            return;
        }
        GameObject go = NGUITools.AddChild(gameObject, loginDialogPrefab);
        LoginDialogController dialog = go.GetComponent<LoginDialogController>();
        if (dialog != null && confirm != null) {
            dialog.Confirm += confirm;
        }
    }

    /// <summary>
    /// Shows the settings dialog in the menu's or the session's form; only one is shown at a time.
    /// </summary>
    public void ShowSettings(GlobalModes mode)
    {
        if (SettingsMessageBoxController.IsShowed) {
            return;
        }
        if (settingsPrefab == null) {
            Debug.LogWarning("MessageBoxManager: no settings prefab");
            return;
        }
        GameObject go = NGUITools.AddChild(gameObject, settingsPrefab);
        SettingsMessageBoxController settings = go.GetComponent<SettingsMessageBoxController>();
        if (settings != null) {
            settings.SwitchMode(mode);
        }
    }

    /// <summary>
    /// Colours the chosen buttons of an open message box red.
    /// </summary>
    public void SetRedButtonMSBox(int id, bool left, bool center, bool right)
    {
        MessageBoxController box;
        if (!_boxes.TryGetValue(id, out box) || box == null) {
            return;
        }
        if (left) {
            SetRed(box.buttonLeft);
        }
        if (center) {
            SetRed(box.buttonCenter);
        }
        if (right) {
            SetRed(box.buttonRight);
        }
    }

    public void ShowWait()
    {
        if (_wait != null) {
            return;
        }
        _wait = waitPrefab != null ? NGUITools.AddChild(gameObject, waitPrefab) : NGUITools.AddChild(gameObject);
        _wait.name = "WaitMessage";
    }

    public void CloseWait()
    {
        if (_wait != null) {
            Destroy(_wait);
            _wait = null;
        }
    }

    public void OnCloseEvent(object sender, EventArgs e)
    {
        if (onClose != null) {
            onClose(sender, e);
        }
    }

    private T CreateBox<T>(GameObject prefab) where T : MessageBoxController
    {
        if (prefab == null) {
            Debug.LogWarning("MessageBoxManager: no prefab for " + typeof(T).Name);
            return null;
        }
        GameObject go = NGUITools.AddChild(gameObject, prefab);
        T box = go.GetComponent<T>();
        if (box == null) {
            Debug.LogWarning("MessageBoxManager: prefab " + prefab.name + " has no " + typeof(T).Name);
            Destroy(go);
        }
        return box;
    }

    private int Register(MessageBoxController box, EventHandler<ResultEventArgs> returnResult)
    {
        int id = ++_lastId;
        _boxes.Add(id, box);
        box.ReturnResultDelegate = returnResult;
        box.ReturnResult += (sender, e) => _boxes.Remove(id);
        if (returnResult != null) {
            box.ReturnResult += returnResult;
        }
        return id;
    }

    private static void SetTexts(MessageBoxController box, string caption, string message,
        string leftText, string centerText, string rightText)
    {
        box.captionLabel.text = caption ?? string.Empty;
        box.messageLabel.text = message ?? string.Empty;
        SetButton(box.buttonLeft, leftText);
        SetButton(box.buttonCenter, centerText);
        SetButton(box.buttonRight, rightText);
    }

    private static void SetButton(UIButtonController button, string text)
    {
        if (button == null) {
            return;
        }
        button.IsVisible = text != null;
        if (text != null) {
            button.Text = text;
        }
    }

    private void SetRed(UIButtonController button)
    {
        if (button != null && button.background != null) {
            button.background.color = redButtonColor;
        }
    }

    private static void SetTradeFields(TradeDialogController box, string icon, string name, int price, Currency currency)
    {
        if (box.target != null) {
            box.target.Icon = icon;
            box.target.Text = name;
        }
        if (box.price != null) {
            box.price.Icon = GetCurrencySprite(currency);
            box.price.Text = price.ToString();
        }
    }

    /// <summary>
    /// Lays the trade box out for its message plus the two icon rows (item and price), 40 units
    /// each.
    /// </summary>
    private static void ArrangeTrade(TradeDialogController box)
    {
        float height = TextUtils.GetMultilineTextFieldHeight(box.messageLabel, box.PanelWidth - 80) + 80f;
        box.HandleArrange(Mathf.Max(height, 120f));
    }

    /// <summary>
    /// Sprite names of the currency icons, as the card info panel uses them.
    /// </summary>
    private static string GetCurrencySprite(Currency currency)
    {
        switch (currency) {
            case Currency.Gold:
                return "gold";
            case Currency.Silver:
                return "silver";
            case Currency.Real:
            case Currency.PWGold:
                return "PW_gold";
            default:
                return null;
        }
    }

    private static bool HasMoney(int price, Currency currency)
    {
        Profile profile = ProfileManager.Instance.Profile;
        switch (currency) {
            case Currency.Gold:
                return profile.Gold >= price;
            case Currency.Silver:
                return profile.Silver >= price;
            case Currency.Real:
            case Currency.PWGold:
                return profile.Real >= price;
            default:
                return true;
        }
    }
}
