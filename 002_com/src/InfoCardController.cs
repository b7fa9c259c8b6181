/*
 * Drives one card info popup that shows a card, a creep or a hero, sets which action buttons are
 * visible from a flag mode, and runs collect, buy, sell, evolve and fuse requests through
 * ProfileManager transactions. A Show overload fills the sprites and labels and then calls
 * SetMode, which turns the mode flags into button visibility, lays the visible buttons out in a
 * centred row and starts the show or update tween. Button handlers open dialogs or start
 * transactions, and the Done callbacks unsubscribe themselves before raising EventTraidResult or
 * EventCollect and calling Hide. Hide resumes the game if it was playing when the card was shown
 * and is now paused, then deactivates the whole object and raises EventHide.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

using com.fenbenix.td.model;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;

public class InfoCardController : MonoBehaviour {
  /// <summary>
  /// Single bits (1 to 32768) each switch one feature, and the named combinations are ready-made
  /// masks. ControlMode is zero, so SetMode with it hides every flag-driven button. For example
  /// InfoMode is 2 + 64 + 512 + 2048 + 32768 = 35394.
  /// </summary>
  [FlagsAttribute]
  public enum InfoCardModes {
    ControlMode   = 0,

    Ok            = 1,
    Close         = 2,
    Shop          = 4,
    Evol          = 8,
    Fuse          = 16,
    Collect       = 32,
    InfoMode      = Close | Bloker | ShowAnim | CloseOnBloker | Upgrades,
    ShopMode      = Close | Shop | Bloker | ShowAnim | CloseOnBloker | Upgrades,
    ShopRealMode  = Close | Shop | Bloker | ShowAnim | CloseOnBloker | ShopReal | Upgrades,
    CollectionMode= Close | Shop | Evol | Fuse | Bloker | ShowAnim | CloseOnBloker | Upgrades,
    InfoRewardMode= Shop | Collect | Bloker | ShowAnim | Share | CardCount | Upgrades,
    RewardMode    = Shop | Collect | Foog | ShowAnim | Share | CardCount | Upgrades,
    ForgeMode     = Collect | Bloker | ShowAnim | CardCount | Upgrades,
    ForgeModeFX   = Collect | Bloker | ForgeFX | CardCount | Upgrades,
    Bloker        = 64,
    ForgeFX       = 128,
    Foog          = 256,
    ShowAnim      = 512,
    ShowUpdate    = 1024,
    CloseOnBloker = 2048,
    Share         = 4096,
    ShopReal      = 8192,
    CardCount     = 16384,
    Upgrades      = 32768
  }

  #region public
  public UIImageCheckbox checkboxX1;
  public UIImageCheckbox checkboxX2;
  public UIImageCheckbox checkboxX4;

  public GameObject cardPanel;
  public AtlasArraySprite cardSprite;
  public AtlasArraySprite creepSprite;
  public UISprite        creepBgSprite;

  public UISprite categorySprite;
  public UISprite bgCategorySprite;
  public GameObject evolPanel;
  public UISlider levelProgress;
  public UISprite evolIcon;
  public UILabel levelLabel;

  public GameObject paramsPanel;
  public UISprite paramsBarSprite;
  public UISprite param1Ico;
  public UISprite param2Ico;
  public UISprite param3Ico;
  public UILabel param1Label;
  public UILabel param2Label;
  public UILabel param3Label;
  public UILabel param1ValueLabel;
  public UILabel param2ValueLabel;
  public UILabel param3ValueLabel;
  public UISprite param1Glass;
  public UISprite param2Glass;
  public UISprite param3Glass;
  public UISlider param1PB;
  public UISlider param3PB;

  public UIButtonController blokerButton;
  public UISprite borderSprite;
  public UILabel titleLabel;
  public UILabel descriptionLabel;
  public UISprite currencyIco;
  public UILabel priceLabel;
  public UIButtonController fuseButton;
  public UIButtonController evolButton;
  public UIButtonController closeButton;
  public UIButtonController okButton;
  public UIButtonController shopButton;

  public UIButtonController collectButton;
  public UIButtonController shareButton;
  public ShareSocialController shareSocialController;

  public UILabel priceShopLabel;
  public UISprite currencyShopSprite;

  public UISprite foogSprite;
  public UILabel cardCountLabel;
  public UISprite cardCountBorder;

  /// <summary>
  /// Outline colour used on the card count label when the collection is full; the normal colour is
  /// read from the label in Awake.
  /// </summary>
  public Color limitErrorEffect = new Color(150f/255f,30f/255f,0f/255f);
  public GameObject upgradeContainer;

  public ParticleSystem fxForgeShowCard;
  public ParticleSystem fxDisappear;

  public UITweenContainer showTween;
  public UITweenContainer updateTween;
  public UITweenContainer collectTween;
  public UITweenContainer disappearTween;

  public bool hideOnStart = true;
  #endregion

  #region events
  /// <summary>
  /// Raised with "BuyMoney", "BoughtCard" or "SoldCard" and the card concerned after the trade
  /// dialogs or transactions.
  /// </summary>
  public event EventHandler<ResultEventArgs> EventTraidResult;
  public event EventHandler EventHide;
  public event EventHandler EventCollect;
  public event EventHandler CollectButtonClickEvent;
  #endregion

  #region private
  private Color _limitNormalEffect;

  public ForgePanelController forge;
  /// <summary>
  /// Game state read in Show and ShowCreep; Hide compares it with the current state to decide
  /// whether to resume play.
  /// </summary>
  private GameStates _stateBeforeShow;
  #endregion

  /// <summary>
  /// Card behind most button actions; Show and ShowCreep set it, ShowHero clears it, and
  /// BuyCard_Done may swap it for the owned copy.
  /// </summary>
  public Card CurrentCard { get; private set; }

  /// <summary>
  /// Captures the layout values that later animations disturb (card panel and params panel
  /// positions, label outline colour) so they can be restored. It also wires every assigned button
  /// once, and hides the count label and upgrade checkboxes until a mode asks for them.
  /// </summary>
  private void Awake() {
    if (cardCountLabel != null) {
      _limitNormalEffect = cardCountLabel.effectColor;
    }

    if (cardPanel == null) {
      // Falls back to a child named "Card" when no panel is assigned in the inspector.
      var cardPanelTransform = transform.FindChild("Card");
      if (cardPanelTransform != null) {
        cardPanel = cardPanelTransform.gameObject;
      }
    }
    if (blokerButton != null)
      blokerButton.Click += HandleBlokerButtonClick;
    if (okButton != null)
      okButton.Click += HandleCloseButtonClick;
    if (closeButton != null)
      closeButton.Click += HandleCloseButtonClick;
    if (collectButton != null)
      collectButton.Click += HandleCollectButtonClick;
    if (fuseButton != null)
      fuseButton.Click += HandleFuseButtonClick;
    if (evolButton != null)
      evolButton.Click += HandleEvolButtonClick;
    if (shareButton != null)
      shareButton.Click += HandleShareButtonClick;
    if (shopButton != null)
      shopButton.Click += HandleShopButtonClick;

    if (fxForgeShowCard != null && fxForgeShowCard.isPlaying)
      fxForgeShowCard.Stop();

    // paramsPanel is not null-checked here, so it must be assigned.
    _paramsPanelPos = paramsPanel.transform.localPosition;
    if (cardPanel != null) {
      _cardPos = cardPanel.transform.localPosition;
    }

    if (cardCountLabel != null) {
      cardCountLabel.enabled = false;
    }

    if (cardCountBorder != null) {
      cardCountBorder.enabled = false;
    }
    SetUpgrades(null);
  }

  /// <summary>
  /// The transaction starts before the click event is raised; the visual collect sequence only runs
  /// once the transaction reports success in TakeCard_Done.
  /// </summary>
  private void HandleCollectButtonClick(object sender, EventArgs e) {
    ProfileManager.Instance.TakeCard(CurrentCard).Done += TakeCard_Done;
    if (CollectButtonClickEvent != null)
      CollectButtonClickEvent(this, EventArgs.Empty);
  }

  /// <summary>
  /// Ignores failed transactions, leaving the card shown. On success it either animates the card
  /// out and defers Hide to the tween callback, or hides at once when neither tween is assigned.
  /// </summary>
  private void TakeCard_Done(ITransaction sender) {
    sender.Done -= TakeCard_Done;
    if (sender.Error != null)
      return;

    if (collectTween != null || disappearTween != null) {
      // Switches to ControlMode so all action buttons vanish while the animation plays, and saves
      // the blocker colour so the completion handler can restore it.
      SetMode(InfoCardModes.ControlMode);
      _blokerColor = blokerButton.background.color;
      // Collectible cards fly into the collection with collectTween; any other card fades with the
      // disappear particles and tween.
      if (CurrentCard.Params.CardSL.isCollect) {
        collectTween.Play(false);
        collectTween.AllTweensFinished += HandleCollectTweenAllTweensFinished;
      } else {
        fxDisappear.Play();
        disappearTween.Play(false);
        disappearTween.AllTweensFinished += HandleCollectTweenAllTweensFinished;
      }
    } else {
      Hide();
      if (EventCollect != null)
        EventCollect(this, EventArgs.Empty);
    }

    AudioManager.Instance.PlayGUISound("FlashCard");
  }

  /// <summary>
  /// Unsubscribes from both tweens because it does not know which one was started. It then puts the
  /// panel position, scale and widget alpha back so the next Show starts from the resting layout,
  /// and only then hides and raises EventCollect.
  /// </summary>
  private void HandleCollectTweenAllTweensFinished(object sender, EventArgs e) {
    collectTween.AllTweensFinished -= HandleCollectTweenAllTweensFinished;
    disappearTween.AllTweensFinished -= HandleCollectTweenAllTweensFinished;
    blokerButton.background.color = _blokerColor;

    if (cardPanel != null) {
      cardPanel.transform.localPosition = _cardPos;
      cardPanel.transform.localScale = Vector3.one;
      foreach (var widget in cardPanel.GetComponentsInChildren<UIWidget>())
        widget.alpha = 1;
    }

    if (fxDisappear != null)
      fxDisappear.Stop();

    Hide();
    if (EventCollect != null)
      EventCollect(this, EventArgs.Empty);
  }

  private void HandleCloseButtonClick(object sender, EventArgs e) {
    Hide();
  }

  /// <summary>
  /// A card still in the shop opens the dialog in buy form with a buy callback and a
  /// not-enough-money callback; any other card opens it in sell form with only the sell callback.
  /// </summary>
  public void HandleShopButtonClick(object sender, EventArgs e) {
    if (CurrentCard != null) {
      if (ProfileManager.Instance.Profile.CardInShop(CurrentCard)) {
        MessageBoxManager.Instance.ShowTradeDialog(CurrentCard, DialogBuy_ReturnResult, null, DialogNotEnoughtMoney_ReturnResult);
      } else {
        MessageBoxManager.Instance.ShowTradeDialog(CurrentCard, null, DialogSell_ReturnResult, null);
      }
    }
  }

  /// <summary>
  /// "ButtonRight" on the not-enough-money dialog closes the card and asks listeners, through
  /// "BuyMoney", to open a way to get currency.
  /// </summary>
  private void DialogNotEnoughtMoney_ReturnResult(object sender, ResultEventArgs e) {
    if (e.ClikedButton == "ButtonRight") {
      Hide();
      if (EventTraidResult != null)
        EventTraidResult(this, new ResultEventArgs("BuyMoney", CurrentCard));
    }
  }

  private void DialogBuy_ReturnResult(object sender, ResultEventArgs e) {
    if (e.ClikedButton == "ButtonRight") {
      ProfileManager.Instance.BuyCard(CurrentCard).Done += BuyCard_Done;
    }
  }

  /// <summary>
  /// The result's Return value is a key into the current collection. When it resolves, CurrentCard
  /// becomes the owned copy so the "BoughtCard" event carries it; an empty or unknown key keeps the
  /// shop card. Here the event is raised before Hide, while SellCard_Done hides first.
  /// </summary>
  private void BuyCard_Done(ITransaction sender) {
    sender.Done -= BuyCard_Done;
    if (sender.Error != null)
      return;

    var result = sender.GetResult() as ReturnActionResult;

    var cardKey = result.Return;
    Card card;
    if (!string.IsNullOrEmpty(cardKey) && ProfileManager.Instance.Profile.CurrentCollection.TryGetValue(cardKey, out card)) {
      CurrentCard = card;
    }

    if (EventTraidResult != null)
      EventTraidResult(this, new ResultEventArgs("BoughtCard", CurrentCard));
    Hide();
  }

  private void DialogSell_ReturnResult(object sender, ResultEventArgs e) {
    if (e.ClikedButton == "ButtonRight") {
      ProfileManager.Instance.SellCard(CurrentCard).Done += SellCard_Done;
    }
  }

  private void SellCard_Done(ITransaction sender) {
    sender.Done -= SellCard_Done;
    if (sender.Error != null)
      return;

    Hide();
    if (EventTraidResult != null)
      EventTraidResult(this, new ResultEventArgs("SoldCard", CurrentCard));

    AudioManager.Instance.PlayGUISound("SellSFX");
  }

  /// <summary>
  /// When the profile refuses evolution an error box appears and the card stays open; otherwise the
  /// card hides and the forge panel, if assigned, opens in evolve mode. Hide does not clear
  /// CurrentCard, so it is still valid for ShowEvol.
  /// </summary>
  private void HandleEvolButtonClick(object sender, EventArgs e) {
    if (CurrentCard != null) {
      if (!ProfileManager.Instance.Profile.CanEvolution(CurrentCard)) {
        MessageBoxManager.Instance.Show(Localization.instance.Get("#EVOLUTION_LABEL"),
          Localization.instance.Get("#FORGE_ERROR"),
          null, Localization.instance.Get("#OK"), null, null, true);
      } else {
        Hide();
        if (forge != null)
          forge.ShowEvol(CurrentCard);
      }
    }
  }

  /// <summary>
  /// Only fills the share controller's icon and message with this card's sprite key and localized
  /// title.
  /// </summary>
  private void HandleShareButtonClick(object sender, EventArgs e) {
    shareSocialController.iconId = CurrentCard.Params.SpriteKey;
    shareSocialController.shareTextMessage = String.Format(Localization.instance.Get("#SHARE_NEW_CARD"), CurrentCard.Params.Title);
  }

  /// <summary>
  /// Same flow as the evolve handler, using CanFuse and the fuse view of the forge panel.
  /// </summary>
  private void HandleFuseButtonClick(object sender, EventArgs e) {
    if (CurrentCard != null) {
      if (!ProfileManager.Instance.Profile.CanFuse(CurrentCard)) {
        MessageBoxManager.Instance.Show(Localization.instance.Get("#FUSE_LABEL"),
          Localization.instance.Get("#FORGE_ERROR2"),
          null, Localization.instance.Get("#OK"), null, null, true);
      } else {
        Hide();
        if (forge != null && CurrentCard != null)
          forge.ShowFuse(CurrentCard);
      }
    }
  }

  /// <summary>
  /// The blocker always swallows clicks behind the card, but it closes the card only when the last
  /// mode had CloseOnBloker.
  /// </summary>
  private void HandleBlokerButtonClick(object sender, EventArgs e) {
    if (_closeOnBlocker) {
      Hide();
    }
  }

  private void Start() {
    if (hideOnStart)
      Hide();
  }

  private Vector3 _cardPos;
  private Color _blokerColor;
  private Vector3 _foogPos;
  private Vector3 _paramsPanelPos;
  private bool _closeOnBlocker;

  /// <summary>
  /// Resets the panel transform first, since a sender animation or collect tween may have left it
  /// moved or scaled. A null card stops after clearing CurrentCard, leaving the previous contents
  /// on screen and the object in its current active state. Everything else is refreshed from
  /// card.Params before SetMode applies the buttons.
  /// </summary>
  public void Show(Card card, InfoCardModes mode) {
    if (cardPanel != null) {
      cardPanel.transform.localPosition = _cardPos;
      cardPanel.transform.localScale = Vector3.one;
    }

    CurrentCard = card;
    if (card == null)
      return;

    if (GameManager.Exists)
      _stateBeforeShow = GameManager.Instance.currentGameState;

    if (!gameObject.active)
      gameObject.SetActiveRecursively(true);

    // Cards use the card sprite slot; the creep slot and its background are turned off because
    // ShowCreep and ShowHero turn them on.
    if (cardSprite.ownerSprite != null)
      cardSprite.ownerSprite.enabled = true;
    if (creepSprite.ownerSprite != null)
      creepSprite.ownerSprite.enabled = false;
    if (creepBgSprite != null)
      creepBgSprite.enabled = false;

    // Prefers an evolution-specific sprite when the atlas has it (lower-cased name), otherwise the
    // base sprite key.
    var newCardSprite = card.Params.SpriteKeyWithEvol.ToLower();
    if (cardSprite.isHaveSprite(newCardSprite)) {
      cardSprite.spriteName = newCardSprite;
    } else {
      cardSprite.spriteName = card.Params.SpriteKey;
    }
    categorySprite.spriteName = card.Params.CategorySpriteKey;
    categorySprite.MakePixelPerfect();

    titleLabel.text = card.Params.Title;
    descriptionLabel.text = card.Params.Description;

    SetRarity(card.Params.Rarity);
    SetEvolLevel(card.EvolLevel);

    // Magic cards show their cooldown with an hourglass icon, towers their prime cost at upgrade
    // level 0, and other categories an empty price, which also hides the icon.
    if (card.Params.Category == CardCategories.Magic) {
      SetPriceString(card.Params.CooldownString);
      currencyIco.spriteName = "hourglassVerySmall";
      currencyIco.MakePixelPerfect();
    } else if (card.Params.Category == CardCategories.Tower) {
      SetPriceString(card.Params.PrimeCostsString(0));
      currencyIco.spriteName = "prime_drop";
      currencyIco.MakePixelPerfect();
    } else {
      SetPriceString(string.Empty);
    }

    levelProgress.sliderValue = card.Params.FuseProgress;
    levelLabel.text = card.Params.FuseProgressString;

    // Upgrade level 0 is the base stats; the upgrade checkboxes change it later through
    // UpgradeIsCheckedChanged.
    SetParams(card, 0);
    SetMode(mode);
  }

  /// <summary>
  /// Reacts only to a checkbox becoming checked, and only for towers. X1 maps to level 0, X2 to 1
  /// and X4 to 2, and that level re-fills the stat values and the description.
  /// </summary>
  private void UpgradeIsCheckedChanged(object sender, EventArgs e) {
    var checkbox = sender as UIImageCheckbox;
    if (checkbox.isChecked && CurrentCard != null && CurrentCard.Params.Category == CardCategories.Tower)
    {
      int uplevel = 0;
      if (checkbox == checkboxX2) {
        uplevel = 1;
      } else if (checkbox == checkboxX4) {
        uplevel = 2;
      }
      SetParams(CurrentCard, uplevel);
      descriptionLabel.text = CurrentCard.Params.Descriptions(uplevel);
    }
  }

  /// <summary>
  /// Shows the card, then flies it out from the sender transform's world position and scale.
  /// </summary>
  public void Show(Card card, InfoCardModes mode, Transform sender) {
    Show(card, mode);
    AnimFromSender(sender.position, sender.localScale);
    AudioManager.Instance.PlayGUISound("OpenCard");
  }

  public void Show(Card card, InfoCardModes mode, Vector3 pos, Vector3 localScale) {
    Show(card, mode);
    AnimFromSender(pos, localScale);
    AudioManager.Instance.PlayGUISound("OpenCard");
  }

  /// <summary>
  /// Uses iTween MoveFrom and ScaleFrom, so the panel starts at the sender and ends at its current
  /// layout over 0.2 seconds. The target point is converted into this object's local space and
  /// keeps the panel's own z. Scale is the sender scale over the border sprite scale: a sender of
  /// 50 by 70 against a border of 200 by 280 starts at 0.25 by 0.25. All widgets start transparent
  /// and TweenColorAlfa fades them in over the same 0.2 seconds.
  /// </summary>
  private void AnimFromSender(Vector3 sendrePos, Vector3 senderScale) {
    if (cardPanel != null) {
      var pos = transform.InverseTransformPoint(sendrePos);
      pos.z = cardPanel.transform.localPosition.z;

      iTween.MoveFrom(cardPanel, iTween.Hash(
        "position", pos, 
        "time", 0.2f,
        "islocal", true));

      var scale = new Vector3(senderScale.x / borderSprite.transform.localScale.x,
        senderScale.y / borderSprite.transform.localScale.y, 1);

      iTween.ScaleFrom(cardPanel, iTween.Hash(
          "scale", scale,
          "time", 0.2f,
          "islocal", true));

      foreach (var widget in cardPanel.GetComponentsInChildren<UIWidget>()) {
        widget.alpha = 0;
      }
      // Reuses the existing fade component if one is attached, and Reset restarts it from its
      // start value each time.
      var tweenColorAlfa = cardPanel.GetComponent<TweenColorAlfa>();
      if (tweenColorAlfa == null)
        tweenColorAlfa = cardPanel.AddComponent<TweenColorAlfa>();
      tweenColorAlfa.duration = 0.2f;
      tweenColorAlfa.from = 0f;
      tweenColorAlfa.to = 100f;
      tweenColorAlfa.includeChildren = true;
      tweenColorAlfa.Reset();
      tweenColorAlfa.enabled = true;
    }
  }

  /// <summary>
  /// Each assigned button's visibility comes from its flag plus a profile or card check. Sharing
  /// also requires the "socialSharing" preference. Collect, fuse, evolve, shop, upgrades and the
  /// count label also need a non-null CurrentCard, so a shown hero gets none of them.
  /// </summary>
  public void SetMode(InfoCardModes mode) {
    if (shareButton != null) {
      shareButton.IsVisible = (mode & InfoCardModes.Share) != 0 && GlobalPreferences.Instance.GetValue("socialSharing").ToBool();
    }

    if (foogSprite != null) {
      foogSprite.enabled = ((mode & InfoCardModes.Foog) != 0);
    }

    if (closeButton != null) {
      closeButton.IsVisible = ((mode & InfoCardModes.Close) != 0);
    }

    if (blokerButton != null) {
      blokerButton.IsVisible = ((mode & InfoCardModes.Bloker) != 0);
    }

    if (cardCountLabel != null) {
      // The count is only shown for collectible cards, where it warns about a full collection.
      if ((mode & InfoCardModes.CardCount) != 0 && CurrentCard != null && CurrentCard.Params.CardSL.isCollect) {
        cardCountLabel.enabled = true;
        if (cardCountBorder != null) {
          cardCountBorder.enabled = true;
        }
        UpdateCardCount();
      } else {
        cardCountLabel.enabled = false;
        if (cardCountBorder != null) {
          cardCountBorder.enabled = false;
        }
      }
    }

    // Stored for HandleBlokerButtonClick, which runs after this call returns.
    _closeOnBlocker = (mode & InfoCardModes.CloseOnBloker) != 0;
    if (collectButton != null) {
      if ((mode & InfoCardModes.Collect) != 0 && CurrentCard != null) {
        // A collectible card can only be collected while the collection has free space; any other
        // card can always be collected.
        if (CurrentCard.Params.CardSL.isCollect) {
          collectButton.IsVisible = ProfileManager.Instance.Profile.GetCardCollectionSpace() > 0;
        } else {
          collectButton.IsVisible = true;
        }
      } else {
        collectButton.IsVisible = false;
      }
    }

    // Fuse and evolve also require the card to allow the action and the forge to be open in the
    // profile.
    if ((mode & InfoCardModes.Fuse) != 0 && CurrentCard != null && CurrentCard.Params.CanBeFused) {
      if (fuseButton != null) {
        fuseButton.IsVisible = ProfileManager.Instance.Profile.ForgeOpened();
      }
    } else if (fuseButton != null) {
      fuseButton.IsVisible = false;
    }

    if ((mode & InfoCardModes.Evol) != 0 && CurrentCard != null && CurrentCard.Params.CanBeEvol) {
      if (evolButton != null) {
        evolButton.IsVisible = ProfileManager.Instance.Profile.ForgeOpened();
      }
    } else if (evolButton != null) {
      evolButton.IsVisible = false;
    }

    if ((mode & InfoCardModes.ForgeFX) != 0) {
      if (fxForgeShowCard != null && !fxForgeShowCard.isPlaying)
        fxForgeShowCard.Play();
    } else if (fxForgeShowCard != null && fxForgeShowCard.isPlaying)
      fxForgeShowCard.Stop();

    if (shopButton != null) {
      // A card still in the shop offers Buy at its shop price and currency. Otherwise a sellable
      // card offers Sell, always priced in silver. If neither applies the button is hidden.
      if ((mode & InfoCardModes.Shop) != 0 && CurrentCard != null && ProfileManager.Instance.Profile.ShopOpened()) {
        if (ProfileManager.Instance.Profile.CardInShop(CurrentCard)) {
          shopButton.IsVisible = true;
          shopButton.Text = Localization.instance.Get("#BUY");
          priceShopLabel.text = CurrentCard.Params.PriceInShop.ToString();
          SetShopCurrency(CurrentCard.Params.ShopSL.currency, currencyShopSprite);
        } else if (ProfileManager.Instance.Profile.CanSell(CurrentCard)) {
          shopButton.IsVisible = true;
          shopButton.Text = Localization.instance.Get("#SELL");
          priceShopLabel.text = CurrentCard.Params.SellPriceInShop.ToString();
          SetShopCurrency(Currency.Silver, currencyShopSprite);
        } else {
          shopButton.IsVisible = false;
        }
      } else {
        shopButton.IsVisible = false;
      }
    }
    if ((mode & InfoCardModes.Upgrades) != 0 && CurrentCard != null) {
      SetUpgrades(CurrentCard);
    } else {
      SetUpgrades(null);
    }

    // The order added here sets the left-to-right order on screen: share, shop, collect, evolve,
    // fuse.
    var repositionList = new List<UIButtonController>();
    if (shareButton != null && shareButton.isVisible)
      repositionList.Add(shareButton);
    if (shopButton != null && shopButton.isVisible)
      repositionList.Add(shopButton);
    if (collectButton != null && collectButton.isVisible)
      repositionList.Add(collectButton);
    if (evolButton != null && evolButton.isVisible)
      repositionList.Add(evolButton);
    if (fuseButton != null && fuseButton.isVisible)
      repositionList.Add(fuseButton);
    if (okButton != null) {
      // OK is only a fallback: it appears when its flag is set and no other action button is
      // visible.
      if ((mode & InfoCardModes.Ok) != 0 && repositionList.Count == 0) {
        okButton.IsVisible = true;
        repositionList.Add(okButton);
      } else {
        okButton.IsVisible = false;
      }
    }
    RepositionButtons(repositionList);

    // ShowAnim wins over ShowUpdate when both are set. Widgets are set transparent first so the
    // show tween can fade them in.
    if ((mode & InfoCardModes.ShowAnim) != 0) {
      if (showTween != null) {
        foreach (var widget in cardPanel.GetComponentsInChildren<UIWidget>()) {
          widget.alpha = 0;
        }
        showTween.Play(false);
      }
    } else if ((mode & InfoCardModes.ShowUpdate) != 0) {
      if (updateTween != null) {
        updateTween.Play(false);
      }
    }
  }

  /// <summary>
  /// Lays the buttons edge to edge as one row centred on x = 0, using each background's x scale as
  /// its width. With widths 100 and 200 the total is 300. The first centre is (100 - 300) / 2 =
  /// -100 and the second is -100 + 50 + 100 = 50, so the row spans -150 to 150.
  /// </summary>
  private void RepositionButtons(List<UIButtonController> repositionList) {
    if (repositionList.Count > 0) {
      float width = 0;
      foreach (var item in repositionList) {
        width += item.background.transform.localScale.x;
      }

      UIButtonController prev = null;
      for (int i = 0; i < repositionList.Count; i++) {
        var cur = repositionList[i];

        if (prev == null) {
          var pos = cur.transform.localPosition;
          pos.x = (cur.background.transform.localScale.x - width) / 2;
          cur.transform.localPosition = pos;
        } else {
          var pos = cur.transform.localPosition;
          pos.x = prev.transform.localPosition.x + prev.background.transform.localScale.x / 2 +
              cur.background.transform.localScale.x / 2;
          cur.transform.localPosition = pos;
        }

        prev = cur;
      }
    }
  }

  /// <summary>
  /// Real and PWGold share one icon, and a currency not listed keeps the previous sprite name.
  /// </summary>
  private void SetShopCurrency(Currency cur, UISprite iconSprite) {
    switch (cur) {
      case Currency.Gold:
        iconSprite.spriteName = "gold";
        break;
      case Currency.Silver:
        iconSprite.spriteName = "silver";
        break;
      case Currency.Real:
        iconSprite.spriteName = "PW_gold";
        break;
      case Currency.PWGold:
        iconSprite.spriteName = "PW_gold";
        break;
    }
    iconSprite.MakePixelPerfect();
  }

  /// <summary>
  /// Builds a fresh card from its key, so it is a new instance rather than one from the player's
  /// collection.
  /// </summary>
  public void Show(Cards cardKey, InfoCardModes mode) {
    var card = Card.Create(cardKey);
    Show(card, mode);
  }

  /// <summary>
  /// Rarity gives blue art, Unique purple, and every other rarity, None included, gray.
  /// </summary>
  private void SetRarity(CardRarity rarity) {
    switch (rarity) {
      case CardRarity.Rarity:
      borderSprite.spriteName = "base_blue";
      paramsBarSprite.spriteName = "bar_blue";
      bgCategorySprite.spriteName = "icon_tower_blue";
      break;
      case CardRarity.Unique:
      borderSprite.spriteName = "base_purple";
      paramsBarSprite.spriteName = "bar_purple";
      bgCategorySprite.spriteName = "icon_tower_purple";
      break;
      default:
      borderSprite.spriteName = "base_gray";
      paramsBarSprite.spriteName = "bar_gray";
      bgCategorySprite.spriteName = "icon_tower_gray";
      break;
    }
  }

  /// <summary>
  /// Levels 0 to 3 are handled; any other value leaves the icon as it was.
  /// </summary>
  private void SetEvolLevel(int evolLevel) {
    switch (evolLevel) {
      case 0:
      evolIcon.enabled = false;
      break;
      case 1:
      evolIcon.enabled = true;
      evolIcon.spriteName = "icon_evo_green";
      break;
      case 2:
      evolIcon.enabled = true;
      evolIcon.spriteName = "icon_evo_yellow";
      break;
      case 3:
      evolIcon.enabled = true;
      evolIcon.spriteName = "icon_evo_red";
      break;
    }
  }

  /// <summary>
  /// Stats are shown only for cards with shooter data; otherwise the panel is moved away. Creep
  /// bars and glass overlays are cleared because this view uses text only. Towers show values for
  /// the chosen upgrade level, while magic shows fixed range, damage and cooldown. Other categories
  /// with shooter data keep the previous labels.
  /// </summary>
  private void SetParams(Card card, int uplevel) {
    if (card.Params.ShooterSL != null) {
      SetParamPanelVisible(true);

      if (param1PB != null)
        param1PB.sliderValue = 0;
      if (param1Glass != null)
        param1Glass.enabled = false;
      if (param2Glass != null)
        param2Glass.enabled = false;
      if (param3Glass != null)
        param3Glass.enabled = false;
      if (param3PB != null)
        param3PB.sliderValue = 0;

      if (card.Params.Category == CardCategories.Tower) {
        param1Ico.spriteName = "icon_speed";
        param1Label.text = Localization.instance.Get("#FIRE_RATE");
        param1ValueLabel.text = card.Params.FireRateStrings(uplevel);

        param2Ico.spriteName = "icon_damage";
        param2Label.text = Localization.instance.Get("#DAMAGE");
        param2ValueLabel.text = card.Params.DamageStrings(uplevel);

        param3Ico.spriteName = "icon_radius";
        param3Label.text = Localization.instance.Get("#RANGE");
        param3ValueLabel.text = card.Params.FireRangeStrings(uplevel);
      } else if (card.Params.Category == CardCategories.Magic) {
        param1Ico.spriteName = "icon_radius";
        param1Label.text = Localization.instance.Get("#RANGE");
        param1ValueLabel.text = card.Params.FireRangeString;

        param2Ico.spriteName = "icon_damage";
        param2Label.text = Localization.instance.Get("#DAMAGE");
        param2ValueLabel.text = card.Params.DamageString;

        param3Ico.spriteName = "icon_magic_cooldown";
        param3Label.text = Localization.instance.Get("#COOLDOWN");
        param3ValueLabel.text = card.Params.CooldownString;
      }
      param1Ico.MakePixelPerfect();
      param2Ico.MakePixelPerfect();
      param3Ico.MakePixelPerfect();
    } else {
      SetParamPanelVisible(false);
    }
  }

  /// <summary>
  /// Same effect as SetPriceString; both hide the currency icon when the price is null or empty.
  /// </summary>
  private void SetPrice(string price) {
    if (string.IsNullOrEmpty(price)) {
      priceLabel.text = string.Empty;
      currencyIco.enabled = false;
    } else {
      priceLabel.text = price;
      currencyIco.enabled = true;
    }
  }

  private void SetPriceString(string price) {
    priceLabel.text = price;
    currencyIco.enabled = !string.IsNullOrEmpty(price);
  }

  /// <summary>
  /// Reuses the creep sprite slot for the hero image and clears every card-specific part: rarity,
  /// evolution icon, stats, price and level. It does not call SetMode or record the game state, so
  /// the buttons and blocker stay as the last mode left them. The category sprite is collapsed to
  /// zero scale.
  /// </summary>
  public void ShowHero(Hero hero) {
    if (hero == null)
      return;

    CurrentCard = null;
    if (!gameObject.active)
      gameObject.SetActiveRecursively(true);

    if (cardSprite.ownerSprite != null)
      cardSprite.ownerSprite.enabled = false;
    if (creepSprite.ownerSprite != null)
      creepSprite.ownerSprite.enabled = true;
    if (creepBgSprite != null)
      creepBgSprite.enabled = true;

    creepSprite.spriteName = hero.img;
    creepSprite.ownerSprite.MakePixelPerfect();

    titleLabel.text = Localization.instance.Get(hero.keyName);
    descriptionLabel.text = Localization.instance.Get(hero.title);

    SetRarity(CardRarity.None);
    SetEvolLevel(0);
    SetParamPanelVisible(false);
    SetPriceString(string.Empty);

    levelLabel.text = string.Empty;
    levelProgress.sliderValue = 0;
    categorySprite.transform.localScale = new Vector3(0, 0, 0);

    updateTween.Play(false);
  }

  /// <summary>
  /// enemyKey must match a Cards enum name exactly, or Enum.Parse throws. The flow mirrors the card
  /// Show, but uses the creep sprite slot, the creep cost as price and creep stats.
  /// </summary>
  public void ShowCreep(string enemyKey, InfoCardModes mode) {
    if (cardPanel != null) {
      cardPanel.transform.localPosition = _cardPos;
      cardPanel.transform.localScale = Vector3.one;
    }

    CurrentCard = Card.Create((Cards)Enum.Parse(typeof(Cards), enemyKey));

    if (GameManager.Exists)
      _stateBeforeShow = GameManager.Instance.currentGameState;

    if (!gameObject.active)
      gameObject.SetActiveRecursively(true);

    if (cardSprite.ownerSprite != null)
      cardSprite.ownerSprite.enabled = false;
    if (creepSprite.ownerSprite != null)
      creepSprite.ownerSprite.enabled = true;
    if (creepBgSprite != null)
      creepBgSprite.enabled = true;

    creepSprite.spriteName = CurrentCard.Params.SpriteKey;
    creepSprite.ownerSprite.MakePixelPerfect();

    categorySprite.spriteName = CurrentCard.Params.CategorySpriteKey;
    categorySprite.MakePixelPerfect();

    titleLabel.text = CurrentCard.Params.Title;
    descriptionLabel.text = CurrentCard.Params.Description;

    SetRarity(CardRarity.None);
    SetEvolLevel(0);
    currencyIco.spriteName = "prime_drop";
    currencyIco.MakePixelPerfect();
    // SetPrice hides the prime icon set just above when the cost string is empty.
    SetPrice(CurrentCard.Params.CostString);

    levelLabel.text = string.Empty;
    levelProgress.sliderValue = 0;

    SetCreepParams();
    SetMode(mode);
  }

  public void ShowCreep(string enemyKey, InfoCardModes mode, Transform sender) {
    ShowCreep(enemyKey, mode);
    AnimFromSender(sender.position, sender.localScale);
  }

  /// <summary>
  /// Speed and health are shown as bars when their strings parse as numbers, clamped to 0 to 1,
  /// with the value label left empty; otherwise the bar is zero and the raw string is shown as
  /// text. Damage is always text: Prime rounded to a whole number by the "0" format.
  /// </summary>
  private void SetCreepParams() {
    if (CurrentCard.Params.EntitySL != null) {
      SetParamPanelVisible(true);

      param1Ico.spriteName = "icon_creep_speed";
      param1Label.text = Localization.instance.Get("#SPEED");

      if (param1Glass != null)
        param1Glass.enabled = true;
      if (param1PB != null) {
        float val = 0;
        var speedStr = CurrentCard.Params.SpeedString;
        if (TryParamStringToFloat(speedStr, out val)) {
          param1PB.sliderValue = val;
          param1ValueLabel.text = string.Empty;
        } else {
          param1PB.sliderValue = 0;
          param1ValueLabel.text = speedStr;
        }
      }

      param2Ico.spriteName = "icon_creep_damage";
      param2Label.text = Localization.instance.Get("#DAMAGE");
      param2ValueLabel.text = CurrentCard.Params.Prime.ToString("0");
      if (param2Glass != null)
        param2Glass.enabled = true;

      param3Ico.spriteName = "icon_creep_health";
      param3Label.text = Localization.instance.Get("#HEALTH");
      if (param3Glass != null)
        param3Glass.enabled = true;
      if (param3PB != null) {
        float val = 0;
        var hpStr = CurrentCard.Params.HPString;
        if (TryParamStringToFloat(hpStr, out val)) {
          param3PB.sliderValue = val;
          param3ValueLabel.text = string.Empty;
        } else {
          param3PB.sliderValue = 0;
          param3ValueLabel.text = hpStr;
        }
      }

      param1Ico.MakePixelPerfect();
      param2Ico.MakePixelPerfect();
      param3Ico.MakePixelPerfect();
    } else {
      SetParamPanelVisible(false);
    }
  }

  /// <summary>
  /// Restores play only if the card was opened during play and the game is now paused. The state
  /// captured in Show is kept, so a later Hide checks the same value again.
  /// </summary>
  public void Hide() {
    if (GameManager.Exists && _stateBeforeShow == GameStates.Play && GameManager.Instance.currentGameState == GameStates.Pause) {
      GameManager.Instance.SetState(GameStates.Resume, EventArgs.Empty);
    }

    if (fxForgeShowCard != null && fxForgeShowCard.isPlaying)
      fxForgeShowCard.Stop();
    gameObject.SetActiveRecursively(false);

    if (EventHide != null)
      EventHide(this, EventArgs.Empty);
  }

  /// <summary>
  /// Parses with float.TryParse (current culture) and clamps to the 0 to 1 range a slider expects:
  /// "1.7" gives 1 and "-0.2" gives 0, both returning true. A non-numeric string returns false.
  /// </summary>
  public bool TryParamStringToFloat(string paramStr, out float result) {
    if (float.TryParse(paramStr, out result)) {
      if (result > 1)
        result = 1;
      if (result < 0)
        result = 0;
      return true;
    } else {
      return false;
    }
  }

  /// <summary>
  /// Hides by moving the panel to y = 10000, keeping its z, instead of deactivating it. Showing it
  /// restores the position saved in Awake.
  /// </summary>
  public void SetParamPanelVisible(bool isVisible) {
    if (isVisible) {
      paramsPanel.transform.localPosition = _paramsPanelPos;
    } else {
      paramsPanel.transform.localPosition = new Vector3(0, 10000, _paramsPanelPos.z);
    }
  }

  /// <summary>
  /// When the count reaches or passes the limit, a cannot-add message is appended on a new line and
  /// the error outline colour is used. For example 50 of 50 triggers it and 49 of 50 does not.
  /// </summary>
  private void UpdateCardCount() {
    var count = ProfileManager.Instance.Profile.CurrentCollection.Count;
    var limit = ProfileManager.Instance.Profile.CardLimit;

    var str = string.Format(Localization.instance.Get("#CARD_COUNT_LABEL"), count, limit);
    if (count >= limit) {
      str = str + "\n" + Localization.instance.Get("#U_CANT_ADD_CARD");
      cardCountLabel.effectColor = limitErrorEffect;
    } else {
      cardCountLabel.effectColor = _limitNormalEffect;
    }
    cardCountLabel.text = str;
  }

  /// <summary>
  /// Does nothing when checkboxX1 is unassigned; otherwise all three checkboxes must be assigned.
  /// Handlers are detached before X1 is set checked and reattached afterwards, so the reset raises
  /// no handler and repeated calls never stack subscriptions.
  /// </summary>
  private void SetUpgrades(Card card)
  {
    if (checkboxX1 == null)
      return;

    checkboxX1.IsCheckedChanged -= UpgradeIsCheckedChanged;
    checkboxX2.IsCheckedChanged -= UpgradeIsCheckedChanged;
    checkboxX4.IsCheckedChanged -= UpgradeIsCheckedChanged;

    checkboxX1.SetState(true);

    // Only towers at evolution 2 or higher get upgrade choices, and the X4 option appears only at
    // level 3. Each label shows the prime cost for its upgrade level.
    if (card != null && card.Params.Category == CardCategories.Tower && card.EvolLevel >= 2)
    {
      checkboxX1.IsVisible = true;
      checkboxX1.IsCheckedChanged += UpgradeIsCheckedChanged;
      checkboxX1.label.text = card.Params.PrimeCostsString(0);

      checkboxX2.IsVisible = true;
      checkboxX2.IsCheckedChanged += UpgradeIsCheckedChanged;
      checkboxX2.label.text = card.Params.PrimeCostsString(1);

      if (card.EvolLevel == 3) {
        checkboxX4.IsVisible = true;
        checkboxX4.IsCheckedChanged += UpgradeIsCheckedChanged;
        checkboxX4.label.text = card.Params.PrimeCostsString(2);
      } else {
        checkboxX4.IsVisible = false;
      }
    } else
    {
      checkboxX1.IsVisible = false;
      checkboxX2.IsVisible = false;
      checkboxX4.IsVisible = false;
    }
  }
}
