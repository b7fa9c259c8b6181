/*
 * Runs the shop panel: on start and on each activation it fills the boosters list with the
 * profile's shop cards of five categories, and HandleCardsUpdatingItem gives each list item click,
 * info and drag handlers. Clicking a card opens a trade dialog; its result, or a trade result from
 * the info card, is routed to DialogBuy_ReturnResult or DialogNotEnoughtMoney_ReturnResult. A real
 * purchase goes through ProfileManager.BuyCard and finishes in BuyCard_Done and AfterBuyCard,
 * which refresh the list and may switch to the loot mini game. _selectedController and _cardToBuy
 * hold the card in flight between these callbacks and are cleared afterwards.
 */
using UnityEngine;

public class ShopPanelController :MonoBehaviour 
{
    public UITabControl shopTabControl;

    public UIListHelper boosters;

    private UIPanelController _panel;
    public InfoCardController infoCardController;
    private MediumCardController _selectedController;
    private com.fenbenix.td.model.Card _cardToBuy;

    /// <summary>
    /// True until the first activation, which selects the Boosters tab once.
    /// </summary>
    bool _firstShow = true;
	
	void Awake () 
    {
	    _panel = GetComponent<UIPanelController>();
        _panel.EventStartActivating += Handle_panelEventStartActivating;
        _panel.EventActivated += Handle_panelEventActivated;
        _panel.EventDeactivated += Handle_panelEventDeactivated;
        _panel.EventStart += Handle_panelEventStart;
        // Item updates from the boosters list are forwarded to HandleCardsUpdatingItem.
        boosters.UpdatingItem += new System.EventHandler<UIListHelper.UpdateItemArgs>(HandleBoostersUpdatingItem);
	}

	void Handle_panelEventDeactivated (object sender, System.EventArgs e)
	{
        // Detaches the info card's trade-result handler while the panel is inactive;
        // Handle_panelEventStartActivating attaches it again.
        infoCardController.EventTraidResult -= HandleInfoCardControllerEventTraidResult;
	}

    private void HandleCardsUpdatingItem(object sender, UIListHelper.UpdateItemArgs e)
    {
        MediumCardController selectedCardController = e.Item.GetComponent<MediumCardController>();
        // Handlers are attached only on new items, so reused items don't stack duplicate click
        // subscriptions; the drag handler is also removed before being added. The card data below
        // is refreshed on every update.
        if(e.IsNew)
        {
            selectedCardController.Click += HandleCardClick;
            selectedCardController.InfoClick += new System.EventHandler(HandleCardInfoClick);
            selectedCardController.checkOnClick = true;
            DragDirect dragDir = selectedCardController.gameObject.GetComponent<DragDirect>();
            dragDir.DragCompleted -= DragCard;
            dragDir.DragCompleted += DragCard;
        }
        var card = e.Content as com.fenbenix.td.model.Card;
        selectedCardController.Card = card;
        selectedCardController.SetPrice(true);
        selectedCardController.IsChecked = false;
        // The lock shows when the card's required shop level is above the player's level: required
        // 5 at level 3 shows it, equal levels don't.
        selectedCardController.LockVisible = card.Params.ShopSL.requiredMinLevel > ProfileManager.Instance.Profile.Level;
        // The special-offer marker shows when the card id is a key in the profile's personal shop.
        selectedCardController.SpecialOfferVisible = ProfileManager.Instance.Profile.PersonalShop.ContainsKey(card.Id);
    }

    private void HandleCardInfoClick(object sender, System.EventArgs e)
    {
        MediumCardController selectedCardController = sender as MediumCardController;
        if (infoCardController != null)
        {
            infoCardController.Show(selectedCardController.Card, InfoCardController.InfoCardModes.ShopMode, selectedCardController.borderSprite.transform);
        }
    }

    private void AddRealClickHandler(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton=="ButtonRight")
        {
            Application.OpenURL("http://account.example/payment/");
        }
    }

    private void HandleCardClick(object sender, System.EventArgs e)
    {
        _selectedController = sender as MediumCardController;
        MessageBoxManager.Instance.ShowTradeDialog(_selectedController.Card, DialogBuy_ReturnResult, null, DialogNotEnoughtMoney_ReturnResult);
    }

    private void DialogBuy_ReturnResult(object sender, ResultEventArgs e)
    {
        // Both ButtonRight from the trade dialog and BoughtCard from the info card count as a
        // purchase; ButtonRight starts a BuyCard transaction that ends in BuyCard_Done, while
        // BoughtCard goes straight to AfterBuyCard.
        if ((e.ClikedButton == "ButtonRight") || (e.ClikedButton == "BoughtCard"))
        {
            AudioManager.Instance.PlayGUISound("BuySFX");
            var buyCard = e.Content as com.fenbenix.td.model.Card;
            TutorialManager.Instance.OnTrigger(TutorialTrigger.SelectCard, "ShopPanel");
            if (e.ClikedButton == "ButtonRight")
            {
                // Kept in a field because the Done callback receives only the transaction, not the
                // card.
                _cardToBuy = buyCard;
                ProfileManager.Instance.BuyCard(buyCard).Done += BuyCard_Done;
            }
            else
            {
                AfterBuyCard(buyCard);
            }
        }
        // The selection is cleared whichever button was pressed.
        if (_selectedController != null)
        {
            _selectedController.IsChecked = false;
            _selectedController = null;
        }
    }

    private void BuyCard_Done(com.fenbenix.td.transaction.ITransaction sender)
    {
        // A failed transaction returns early, skipping the tutorial trigger and the refresh and
        // leaving _cardToBuy set.
        if(sender.Error != null)
            return;

        TutorialManager.Instance.OnTrigger(TutorialTrigger.SelectCard, "ShopPanel");
        AfterBuyCard(_cardToBuy);
        _cardToBuy = null;
    }

    private void AfterBuyCard(com.fenbenix.td.model.Card card)
    {
        // Reloads the list after the purchase; a non-null Loot on the profile sends the panel
        // manager to LootMiniGame, and collectible cards set the NewCollection flag.
        UpdateList(true);
        if (ProfileManager.Instance.Profile.Loot != null)
        {
            _panel.Manager.StartSetCurrentPanel("LootMiniGame");
        }
        if (card.Params.CardSL.isCollect)
        {
            ProfileManager.Instance.Profile.Set("NewCollection", true);
        }
        if (_selectedController != null)
        {
            _selectedController.IsChecked = false;
            _selectedController = null;
        }
    }

    private void DialogNotEnoughtMoney_ReturnResult(object sender, ResultEventArgs e)
    {
        // ButtonRight or BuyMoney both switch the shop tabs to the Money panel.
        if ((e.ClikedButton == "ButtonRight") || (e.ClikedButton == "BuyMoney"))
        {
            shopTabControl.panelManager.StartSetCurrentPanel("Money");
        }
        if (_selectedController != null)
        {
            _selectedController.IsChecked = false;
            _selectedController = null;
        }
    }

    private void HandleMoneyUpdatingItem(object sender, UIListHelper.UpdateItemArgs e)
    {
        HandleCardsUpdatingItem(sender, e);
    }

    void HandleBoostersUpdatingItem(object sender, UIListHelper.UpdateItemArgs e)
    {
        HandleCardsUpdatingItem(sender, e);
    }

    void Handle_panelEventStart (object sender, System.EventArgs e)
    {
        UpdateList(true);
    }

    void UpdateList(bool updateBoosters)
    {
        if (updateBoosters)
        {
            // Fills the list with shop cards of the Tower, Magic, Enchant, Booster and Chest
            // categories, then updates the ListSlide for the new items.
            boosters.UpdateItems(ProfileManager.Instance.Profile.GetShopCards(com.fenbenix.td.core.CardCategories.Tower, com.fenbenix.td.core.CardCategories.Magic, com.fenbenix.td.core.CardCategories.Enchant, com.fenbenix.td.core.CardCategories.Booster, com.fenbenix.td.core.CardCategories.Chest));
            boosters.GetComponent<ListSlide>().UpdateSlide();
        }
    }

    void Handle_panelEventActivated (object sender, System.EventArgs e)
    {
        TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "ShopPanel");
        ProfileManager.Instance.PanelEnter(_panel.gameObject.name);
        // Entering the panel clears the NewShop profile flag.
        ProfileManager.Instance.Profile.Set("NewShop", false);
    }

    void Handle_panelEventStartActivating (object sender, System.EventArgs e)
    {
        if(_firstShow)
        {
            shopTabControl.panelManager.StartSetCurrentPanel("Boosters");
            _firstShow = false;
        }
        UpdateList(true);
        HintManager.Instance.ShowUnlockScreen(UnlockScreen.Shop);
        // Removing before adding keeps a single subscription across repeated activations.
        infoCardController.EventTraidResult -= HandleInfoCardControllerEventTraidResult;
        infoCardController.EventTraidResult += HandleInfoCardControllerEventTraidResult;
    }

    private void HandleInfoCardControllerEventTraidResult(object sender, ResultEventArgs e)
    {
        // Only BuyMoney and BoughtCard from the info card are handled; any other result is
        // ignored.
        if (e.ClikedButton == "BuyMoney")
        {
            DialogNotEnoughtMoney_ReturnResult(sender, e);
        }
        else if (e.ClikedButton == "BoughtCard")
        {
            DialogBuy_ReturnResult(sender, e);
        }
    }

    private void DragCard(object sender, System.EventArgs ar)
    {
        DragDirect dragD = (DragDirect)sender;
        com.fenbenix.td.model.Card card = dragD.GetComponent<MediumCardController>().Card;
        // Only Booster cards react to a drag; the other categories fall through with no effect.
        switch (card.Params.Category)
        {
            case com.fenbenix.td.core.CardCategories.Tower:
                break;
            case com.fenbenix.td.core.CardCategories.Enchant:
                break;
            case com.fenbenix.td.core.CardCategories.Magic:
                break;
            case com.fenbenix.td.core.CardCategories.Booster:
                Vector2 dir = new Vector2(0.0f, 0.0f);
                // A drag keyed LEFT slides the list by +10 on x and RIGHT by -10; any other key
                // passes a zero vector.
                if (dragD.KEY_DIRECT.Equals("LEFT"))
                {
                    dir = new Vector2(10.0f, 0.0f);
                }
                else if (dragD.KEY_DIRECT.Equals("RIGHT"))
                {
                    dir = new Vector2(-10.0f, 0.0f);
                }
                boosters.GetComponent<ListSlide>().Drag(dir);
                break;
             default:
                break;
        }
       
    }
}
