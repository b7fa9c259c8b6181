/*
 * Shows one card in medium size. The Card setter fills the art, title, rarity border, evolution
 * badge, price and in-deck mark. The boolean properties toggle the lock, check, max, card-back and
 * special-offer overlays. Clicks come in from the info and buy buttons and go out as Click,
 * InfoClick and IsCheckedChanged. Awake hides every overlay, so a card starts plain until its
 * properties are set.
 */
using UnityEngine;
using System;

public class MediumCardController : MonoBehaviour {

  public AtlasArraySprite cardSprite;
  public UISprite borderSprite;
  public UISprite evolSprite;
  public UILabel titleLabel;
  public UILabel priceLabel;
  public UILabel fuselevelLabel;
  public UISprite currencySprite;
  public UISprite lockSprite;

  public UISprite checkSprite;
  public UISprite tickSprite;
  public UISprite maxSprite;
  public UIButtonController infoButton;

  public UISprite iconNew;

  public UIButtonController buyButton;

  public UILabel inDeckLabel;
  public UISprite inDeckSprite;
  
  public UISprite specialOfferBackground;
  public UILabel specialOfferLabel;
  
  public Color cardFadeColor;
  
  public bool checkOnClick = false;
  public bool useTick = false;

  private com.fenbenix.td.model.Card _card;
  private bool _lockVisible = false;
  private bool _isChecked = false;
  private bool _isSetMaxSprite = false;

  private bool _invered = false;
  /// <summary>
  /// The art's design scale, taken in Awake and restored each time a card is set.
  /// </summary>
  private Vector3 _scardSpriteScale;
  
  private bool _specialOfferVisible = false;

  private void Awake() {
    // Taken before anything can change the art's scale, so the Card setter always restores the
    // prefab's size.
    _scardSpriteScale = cardSprite.transform.localScale;
    infoButton.Click += HandleInfoButtonClick;
    if (buyButton != null) {
      buyButton.Click += HandleBuyButtonClick;
      // The buy button stays hidden until SetPrice is called with inShop true.
      buyButton.isVisible = false;
    }

    if (tickSprite != null) {
      tickSprite.enabled = false;
    }
    checkSprite.enabled = false;
    lockSprite.enabled = false;
    if (inDeckLabel != null)
      inDeckLabel.enabled = false;
    if (inDeckSprite != null)
      inDeckSprite.enabled = false;
      
    if (specialOfferLabel != null)
      specialOfferLabel.enabled = false;
    if (specialOfferBackground != null)
      specialOfferBackground.enabled = false;

    // Set through the property, so the max sprite starts hidden too.
    IsSetMaxSprite = false;

    if (iconNew != null) {
      iconNew.enabled = false;
    }
  }

  public event EventHandler Click;

  public event EventHandler InfoClick;

  public event EventHandler IsCheckedChanged;

  public com.fenbenix.td.model.Card Card {
    get { return _card; }
    set {
      _card = value;
      // An inverted card keeps the new value but shows nothing; turning it face up applies the
      // card again.
      if (_card != null && !_invered) {
        string key = _card.Params.SpriteKeyWithEvol.ToLower();
        // Uses the lowercased evolution key when the atlas holds that sprite; otherwise it falls
        // back to the plain SpriteKey, not lowercased.
        if (cardSprite.isHaveSprite(key)) { cardSprite.spriteName = key; }
        else { cardSprite.spriteName = _card.Params.SpriteKey; }

        cardSprite.transform.localScale = _scardSpriteScale;

        titleLabel.text = _card.Params.Title;
        SetRarity();
        SetEvol();
        // Shows the in-game price; a shop view calls SetPrice(true) after setting the card.
        SetPrice(false);
        SetInDeck();
      }
    }
  }

  public bool LockVisible {
    get { return _lockVisible; }
    set {
      _lockVisible = value;
      lockSprite.enabled = _lockVisible;
      // A locked card's art is tinted with cardFadeColor; unlocking restores white.
      if (_lockVisible) {
        cardSprite.ownerSprite.color = cardFadeColor;
      } else {
        cardSprite.ownerSprite.color = Color.white;
      }
    }
  }

  public bool IsChecked {
    get { return _isChecked; }
    set {
      _isChecked = value;
      if (tickSprite != null) {
        // The tick shows only when useTick is on.
        tickSprite.enabled = useTick && _isChecked;
      }
      checkSprite.enabled = _isChecked;

      if (_card != null) {
        // The max badge shows when IsSetMaxSprite is on, the card is unchecked, and the card is at
        // max evolution or max fuse. With no card, the badge is left as it was.
        maxSprite.enabled = _isSetMaxSprite && !_isChecked && (_card.Params.IsMaxEvol || _card.Params.IsMaxFuse);
      }
      // Raised on every set, even when the value does not change.
      if (IsCheckedChanged != null) {
        IsCheckedChanged(this, EventArgs.Empty);
      }
    }
  }

  public bool IsSetMaxSprite {
    get { return _isSetMaxSprite; }
    set {
      _isSetMaxSprite = value;
      if (maxSprite != null) {
        // Shows the badge at once, whatever the card; the next IsChecked set applies the card's
        // conditions.
        maxSprite.enabled = _isSetMaxSprite;
      }
    }
  }

  public bool Inverted {
    get {
      return _invered;
    }
    set {
      _invered = value;
      // Face up: the front widgets come back, then the offer and the card are applied again. The
      // card's setter puts the rarity border back over the card back.
      if (!_invered) {
        infoButton.isVisible = true;
        titleLabel.enabled = true;
        priceLabel.enabled = true;
        lockSprite.enabled = LockVisible;
        cardSprite.ownerSprite.enabled = true;
        
        SpecialOfferVisible = _specialOfferVisible;
        
        Card = _card;
      } else {
        if (specialOfferLabel != null)
          specialOfferLabel.enabled = false;
        if (specialOfferBackground != null)
          specialOfferBackground.enabled = false;
        infoButton.isVisible = false;
        evolSprite.enabled = false;
        currencySprite.enabled = false;
        titleLabel.enabled = false;
        fuselevelLabel.enabled = false;
        priceLabel.enabled = false;
        lockSprite.enabled = false;
        cardSprite.ownerSprite.enabled = false;
        if (inDeckSprite != null) {
          inDeckSprite.enabled = false;
        }
        if (inDeckLabel != null) {
          inDeckLabel.enabled = false;
        }

        // Face down: every front widget is hidden and the border shows the card back.
        borderSprite.spriteName = "Card_rubashka";
        borderSprite.MakePixelPerfect();
      }
    }
  }

  public bool SpecialOfferVisible
  {
    get {
      return _specialOfferVisible;
    }
    set {
      _specialOfferVisible = value;

      // The value is kept while the card is inverted and shown when it turns face up; the offer
      // replaces the fuse level label.
      if (!_invered) {
        if (specialOfferLabel != null)
          specialOfferLabel.enabled = value;
        if (specialOfferBackground != null)
          specialOfferBackground.enabled = value;
          
        fuselevelLabel.enabled = !value;
      }
    }
  }

  private void HandleInfoButtonClick(object sender, EventArgs e) {
    // While the tutorial is shown, the info button acts as a plain card click.
    if (TutorialManager.Instance.isShown) {
      OnClick();
    } else if (InfoClick != null) {
      InfoClick(this, EventArgs.Empty);
    }
  }

  private void HandleBuyButtonClick(object sender, EventArgs e) {
    OnClick();
  }

  private void SetRarity() {
    if (_card != null) {
      // Rarity picks the border: blue or purple for the two named rarities, gray for any other.
      switch (_card.Params.Rarity) {
        case com.fenbenix.td.core.CardRarity.Rarity:
          borderSprite.spriteName = "base_blue_m";
          break;
        case com.fenbenix.td.core.CardRarity.Unique:
          borderSprite.spriteName = "base_purple_m";
          break;
        default:
          borderSprite.spriteName = "base_gray_m";
          break;
      }
      borderSprite.MakePixelPerfect();
    }
  }

  private void SetEvol() {
    if (_card != null) {
      // Levels 0 to 3 hide or pick the badge; any other level leaves it as it was.
      switch (_card.EvolLevel) {
        case 0:
          evolSprite.enabled = false;
          break;
        case 1:
          evolSprite.enabled = true;
          evolSprite.spriteName = "icon_evo_green_m";
          break;
        case 2:
          evolSprite.enabled = true;
          evolSprite.spriteName = "icon_evo_yellow_m";
          break;
        case 3:
          evolSprite.enabled = true;
          evolSprite.spriteName = "icon_evo_red_m";
          break;
      }

      fuselevelLabel.text = _card.Params.FuseLevelString;
    }
  }

  public void SetPrice(bool inShop) {
    if (_card != null) {
      // In the shop, the shop currency and price show and the buy button appears; elsewhere the
      // in-game price string shows.
      if (inShop == true) {
        SetCurrency(_card.Params.CurrencyInShop);
        priceLabel.text = _card.Params.PriceInShop.ToString();
        buyButton.isVisible = true;
      } else {
        SetCurrency(_card.Params.CurrencyInGame);
        priceLabel.text = _card.Params.PriceInGameString;
      }
    }
  }

  private void SetCurrency(com.fenbenix.td.core.Currency cur) {
    switch (cur) {
      case com.fenbenix.td.core.Currency.Gold:
        currencySprite.enabled = true;
        currencySprite.spriteName = "gold_ico_small";
        break;
      case com.fenbenix.td.core.Currency.Silver:
        currencySprite.enabled = true;
        currencySprite.spriteName = "silver_ico_small";
        break;
      case com.fenbenix.td.core.Currency.Real:
        currencySprite.enabled = true;
        currencySprite.spriteName = "PW_Gold_s";
        break;
      case com.fenbenix.td.core.Currency.Prime:
        currencySprite.enabled = true;
        currencySprite.spriteName = "primeVerySmall";
        break;
      case com.fenbenix.td.core.Currency.TimeCooldown:
        currencySprite.enabled = true;
        currencySprite.spriteName = "hourglassVerySmall";
        break;
      // Any other currency hides the icon.
      default:
        currencySprite.enabled = false;
        break;
    }
    currencySprite.MakePixelPerfect();
  }

  private void OnClick() {
    if (Click != null) {
      Click(this, EventArgs.Empty);
    }
    // Click is raised before the check toggles, so its handlers still see the old IsChecked.
    if (checkOnClick == true) {
      AudioManager.Instance.PlayGUISound("MarkedObject");
      IsChecked = !IsChecked;
    }
  }

  public void SetInDeck() {
    // Shows the in-deck mark when the profile's deck holds this card.
    if (_card != null && ProfileManager.Instance.Profile.CardInDeck(_card)) {
      if (inDeckLabel != null)
        inDeckLabel.enabled = true;
      if (inDeckSprite != null)
        inDeckSprite.enabled = true;
    } else {
      if (inDeckLabel != null)
        inDeckLabel.enabled = false;
      if (inDeckSprite != null)
        inDeckSprite.enabled = false;
    }
  }

  public void SetAsNew(bool isNew) {
    if (iconNew != null) {
      iconNew.enabled = isNew;
    }
  }
}
