/*
 * Runs an evolution panel where two cards are put into slots and combined. Slot one is filled
 * either from outside through FillCardSlot or by picking in the CardSelector that
 * changeButtonHandler opens. Filling slot one clears slot two and enables the second slot's
 * buttons. Once both slots hold cards, okSelectorClickHandler builds a forecast card to show the
 * resulting evolution level, price and stat change, and enables the split button. Splitting is
 * confirmed through a message box, then plays an EvolvAnimController; when that animation ends,
 * ProfileManager is asked to evolve the two cards and the result is shown with a stats bar.
 */
using System;
using System.Linq;
using UnityEngine;
using com.fenbenix.td.model;
using com.fenbenix.td.logic;
using com.fenbenix.td.core;

public class EvolutionController : MonoBehaviour
{
    public GameObject infoCardPrefab;

    public Transform infoCard1Pos;
    public Transform infoCard2Pos;

    /// <summary>
    /// Created from infoCardPrefab in Awake and parented under infoCard1Pos and infoCard2Pos. They
    /// display cardSlot1 and cardSlot2.
    /// </summary>
    private InfoCardController _infoCardSlot1;
    private InfoCardController _infoCardSlot2;

    public UILabel changeButtonLabel1;
    public UILabel changeButtonLabel2;
    public UILabel forecastLabel;
    public UILabel moneyLabel;

    public UIPanelController panelController;
    public UIPanelController thisPanelController;
    public InfoCardController infoCardController;
    public CardSelector scController;

    public TweenPosition forecastBgTP;
    public TweenPosition forecastLabelTP;

    public UIButton splitButton;

    public UIButtonMessage evolChangeButton1Big;
    public GameObject evolChangeButton2;
    public GameObject evolChangeButton2Big;
    private UISprite evolChangeButton2BigSprite;
    private BoxCollider evolChangeButton2BigCollider;

    public GameObject animPrefab;

    public GameObject statsInfoBarPrefab;

    public UIPanelManager panelManager;

    private GameEntitiesSL _towerSL;

    #region Selection logic

    /// <summary>
    /// Name of the button object that opened the selector. okSelectorClickHandler compares it with
    /// fixed names to pick the target slot, and it is cleared after each pick and on deactivation.
    /// </summary>
    private string currentSlotName;

    /// <summary>
    /// The Key of cardSlot1 seeds the forecast card. cardSlot2 is reset to null whenever cardSlot1
    /// is set.
    /// </summary>
    private Card cardSlot1; 
    private Card cardSlot2;

    #endregion

    #region Fused card info bar controller    

    /// <summary>
    /// Made by ShowStatsInfoBar, which destroys any previous bar before adding a new one.
    /// </summary>
    private StatsInfoBarController _infoController;    

    #endregion

    /// <summary>
    /// Set when the profile's Silver is at least the evolution price, and reset by
    /// hideForecastPanel. splitButtonHandler reads it to choose between the confirm dialog and the
    /// not-enough-silver message.
    /// </summary>
    private bool _enoughSilver;

    /// <summary>
    /// The forecast tweens stay disabled and the split button locked until both slots are filled.
    /// The info cards are created here so that Start and the handlers can use them.
    /// </summary>
    private void Awake()
    {        
        forecastBgTP.enabled = false;
        forecastLabelTP.enabled = false;

        splitButton.isEnabled = false;
        _enoughSilver = false;

        _infoCardSlot1 = (Instantiate(infoCardPrefab) as GameObject).GetComponent<InfoCardController>();
        _infoCardSlot1.transform.parent = infoCard1Pos;
        _infoCardSlot1.transform.localPosition = Vector3.zero;
        _infoCardSlot1.transform.localScale = Vector3.one;
        _infoCardSlot2 = (Instantiate(infoCardPrefab) as GameObject).GetComponent<InfoCardController>();
        _infoCardSlot2.transform.parent = infoCard2Pos;
        _infoCardSlot2.transform.localPosition = Vector3.zero;
        _infoCardSlot2.transform.localScale = Vector3.one;

        // Cached so that EnableSecondCard can fade the second big button and switch off its
        // collider.
        evolChangeButton2BigSprite = evolChangeButton2Big.GetComponent<UISprite>();
        evolChangeButton2BigCollider = evolChangeButton2Big.GetComponent<BoxCollider>();
    }

    /// <summary>
    /// The handlers are attached to both panelController and this panel's own controller, so events
    /// from either panel reach them. Clear runs first; then a card passed to FillCardSlot before
    /// Start is put back into slot one.
    /// </summary>
    private void Start()
    {
        _infoCardSlot1.SetMode(InfoCardController.InfoCardModes.ControlMode);
        _infoCardSlot2.SetMode(InfoCardController.InfoCardModes.ControlMode);

        panelController.EventDeactivated += HandlePanelEventDeactivated;
        thisPanelController.EventDeactivated += HandlePanelEventDeactivated;        

        panelController.EventStartActivating += HandlePanelEventActivating;
        thisPanelController.EventStartActivating += HandlePanelEventActivating;
        thisPanelController.EventStartDeactivating += HandlePanelEventDeactivating;
        panelController.EventStartDeactivating += HandlePanelEventDeactivating;
        Clear();
        if (tempCardItem != null)
        {
            InnerFillCardSlot(tempCardItem);
        }
    }

    public void Clear()
    {
        // Returns the panel to its empty state: both labels show the add text, both slots are null
        // and hidden, the forecast is hidden, the second slot is greyed out and the first big
        // button is usable again.
        changeButtonLabel1.text = Localization.instance.Get("#ADD");
        changeButtonLabel2.text = Localization.instance.Get("#ADD");
        cardSlot1 = null;
        cardSlot2 = null;
        _infoCardSlot1.Hide();
        _infoCardSlot2.Hide();
        hideForecastPanel();
        EnableSecondCard(false);
        evolChangeButton1Big.enabled = true;
    }

    private void HandlePanelEventDeactivated(object sender, EventArgs e)
    {                
        // Both panels' Deactivated events lead here. In C#, removing a delegate that is not
        // subscribed does nothing.
        scController.pressOK -= okSelectorClickHandler;
        tempCardItem = null;
        Clear();
    }

    private void HandlePanelEventActivating(object sender, EventArgs e)
    {
        scController.pressOK += okSelectorClickHandler;
        // A pending tempCardItem means FillCardSlot has just filled slot one, so the slots are
        // kept and only the pending card is dropped. Otherwise the panel is cleared.
        if (tempCardItem != null)
        {
            tempCardItem = null;
        }
        else
        {
            Clear();
        }
        TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "EvolutionPanel");
    }

    private void HandlePanelEventDeactivating(object sender, EventArgs e)
    {
        scController.pressOK -= okSelectorClickHandler;
        // The selector is hidden by moving it far below the view; changeButtonHandler brings it
        // back to y 0.
        scController.transform.localPosition = new Vector3(0.0f, -5000.0f, -600.0f);
        currentSlotName = string.Empty;
    }
    /// <summary>
    /// Запустить панель выбора карточек
    /// </summary>
    /// <param name="go"></param>
    public void changeButtonHandler(GameObject go)
    {
        // The name of the pressed button decides the rules. For slot one, only cards with
        // EvolLevel 0 in the Tower and Magic categories are offered, minus the card already in
        // slot one. For slot two with slot one filled, the category is limited to slot one's, and
        // the keys also take every collection card whose Key differs from slot one's or whose
        // EvolLevel is 0, plus slot one's own Id. The card in slot two is excluded.
        currentSlotName = go.name;
        var filterCategoryList = new System.Collections.Generic.List<CardCategories>();
        var keyList = new System.Collections.Generic.List<string>();
        var exceptionList = new System.Collections.Generic.List<string>();

        // More cards are appended to this list for slot two, so the same Id can appear twice in
        // keyList.
        var buildingsList = ProfileManager.Instance.Profile.CurrentCollection.Values.Where(ci => ci.EvolLevel == 0).ToList();

        AudioManager.Instance.PlayGUISound("Click_Arrow");

        if ((currentSlotName == "EvolChangeButton1") || (currentSlotName == "EvolChangeButton1Big"))
        {            
            if (cardSlot1 != null)
            {
                exceptionList.Add(cardSlot1.Id);
            }

            filterCategoryList.Add(CardCategories.Tower);
            filterCategoryList.Add(CardCategories.Magic);
        }
        else
        {            
            if (cardSlot1 != null)
            { 
                filterCategoryList.Add(cardSlot1.Params.Category);

                var buildingsList1 = ProfileManager.Instance.Profile.CurrentCollection.Values.Where(ci => (ci.Key != cardSlot1.Key || ci.EvolLevel == 0)).ToList();
                buildingsList.AddRange(buildingsList1);

                keyList.Add(cardSlot1.Id);
            }
            else
            {                
                filterCategoryList.Add(CardCategories.Tower);
                filterCategoryList.Add(CardCategories.Magic);
            }

            if (cardSlot2 != null)
            {
                exceptionList.Add(cardSlot2.Id);
            }
        }

        foreach (var c in buildingsList)
        {
            keyList.Add(c.Id);
        }

        // A non-zero return is taken to mean there are cards to pick, and the selector is brought
        // on screen. Zero shows an error message instead.
        int er = scController.StartSelectorByKeyWithExceptionForEvolve(1, filterCategoryList, keyList, exceptionList);

        if (er != 0)
        {
            scController.transform.localPosition = new Vector3(0.0f, 0.0f, -25.0f);
        } 
        else if ((currentSlotName == "EvolChangeButton1") || (currentSlotName == "EvolChangeButton1Big"))
        {
            // With the shop open, the dialog gets OK and a shop button. With the shop closed, it
            // gets only OK, passed in a different argument position.
            if (ProfileManager.Instance.Profile.ShopOpened())
            {
                MessageBoxManager.Instance.Show(Localization.instance.Get("#FORGESPANEL"), Localization.instance.Get("#FORGE_ERROR4"), Localization.instance.Get("#OK"), null, Localization.instance.Get("#SHOPPANEL"), dialogButtonHandler, true);
            }
            else
            {
                MessageBoxManager.Instance.Show(Localization.instance.Get("#FORGESPANEL"), Localization.instance.Get("#FORGE_ERROR4"), null, Localization.instance.Get("#OK"), null, dialogButtonHandler, true);    
            }
        }
        else
        {
            if (ProfileManager.Instance.Profile.ShopOpened())
            {
                MessageBoxManager.Instance.Show(Localization.instance.Get("#FORGESPANEL"), Localization.instance.Get("#FORGE_ERROR"), Localization.instance.Get("#OK"), null, Localization.instance.Get("#SHOPPANEL"), dialogButtonHandler, true);
            }
            else
            {
                MessageBoxManager.Instance.Show(Localization.instance.Get("#FORGESPANEL"), Localization.instance.Get("#FORGE_ERROR"), null, Localization.instance.Get("#OK"), null, dialogButtonHandler, true);
            }
        }

        TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, currentSlotName);
    }
    /// <summary>
    /// Слить карты для получения эффекта
    /// </summary>
    /// <param name="go"></param>
    public void splitButtonHandler(GameObject go)
    {
        // Nothing happens unless both slots are filled. While a tutorial is shown, the confirm
        // dialog is skipped and SplitDialogResult receives ButtonRight directly.
        if (cardSlot1 != null && cardSlot2 != null)
        {            
            if (_enoughSilver)
            {
                if(TutorialManager.Instance.isShown)
                {
                    SplitDialogResult(this, new ResultEventArgs("ButtonRight"));
                }
                else MessageBoxManager.Instance.Show(Localization.instance.Get("#EVOL_SPLIT_TITLE"), Localization.instance.Get("#EVOL_SPLIT_MESSAGE"),
                                                 Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#YES"), SplitDialogResult, false);
            }
            else
            {
                if (ProfileManager.Instance.Profile.ShopOpened())
                {
                    MessageBoxManager.Instance.Show(Localization.instance.Get("#EVOL_SPLIT_TITLE"), Localization.instance.Get("#EVOL_NOT_ENOUGH_SILVER"), null, Localization.instance.Get("#OK"), null, BuySilver, false);
                }
                else
                {
                    MessageBoxManager.Instance.Show(Localization.instance.Get("#EVOL_SPLIT_TITLE"), Localization.instance.Get("#EVOL_NOT_ENOUGH_SILVER"), null, Localization.instance.Get("#OK"), null, BuySilver, false);
                }
            } 
        }
    }

    private void dialogButtonHandler(object sender, ResultEventArgs e)
    {
        // ButtonLeft closes without action and ButtonRight switches the panel manager to panel
        // index 2. Any other button does nothing.
        if (e.ClikedButton == "ButtonLeft")
        {
            return;
        }

        if (e.ClikedButton == "ButtonRight")
        {
            panelManager.StartSetCurrentPanel(2);
        }
    }

    private void BuySilver(object sender, ResultEventArgs e)
    {
        // Only ButtonRight opens the shop. The handler attached to the next panel then switches
        // the shop's tab to Money as it starts activating.
        if (e.ClikedButton == "ButtonRight")
        {
            panelController.Manager.StartSetCurrentPanel("ShopPanel");
            panelController.Manager.NextPanel.EventStartActivating += HandleEventStartActivatingShop;
        }
    }

    private void HandleEventStartActivatingShop(object sender, EventArgs e)
    {
        // Switches the shop's inner tab manager to its Money panel.
        panelController.Manager.CurrentPanel.GetComponent<ShopPanelController>().shopTabControl.panelManager.StartSetCurrentPanel("Money");
        panelController.Manager.CurrentPanel.EventStartActivating -= HandleEventStartActivatingShop;
    }

    /// <summary>
    /// Card handed in through FillCardSlot. It lets Start and panel activation tell that slot one
    /// was filled from outside.
    /// </summary>
    private Card tempCardItem;

    public void FillCardSlot(Card cardItem)
    {
        tempCardItem = cardItem;
        InnerFillCardSlot(tempCardItem);
    }
    
    /// <summary>
    /// Enables both forecast tweens, resets them to their start and plays them forward, then plays
    /// a notice sound.
    /// </summary>
    private void showForecastPanel()
    {
        forecastBgTP.enabled = true;
        forecastLabelTP.enabled = true;
        
        forecastBgTP.Reset();
        forecastLabelTP.Reset();

        forecastBgTP.Play(true);
        forecastLabelTP.Play(true);

        AudioManager.Instance.PlayGUISound("PrognosisNotice");
    }

    /// <summary>
    /// Puts the forecast pieces back at fixed positions at y -200 instead of playing the tweens
    /// backward. It also locks splitting and zeroes the shown price until both slots are filled
    /// again.
    /// </summary>
    private void hideForecastPanel()
    {
        forecastBgTP.transform.localPosition = new Vector3(105, -200, 0);
        forecastLabelTP.transform.localPosition = new Vector3(107, -200, -3);

        splitButton.isEnabled = false;
        _enoughSilver = false;
        moneyLabel.text = "0";
    }

    /// <summary>
    /// Same update of slot one as a pick in the selector: shows the card, clears slot two, hides
    /// the forecast and enables the second slot. The first big button is disabled once slot one
    /// holds a card.
    /// </summary>
    public void InnerFillCardSlot(Card cardItem)
    {
        _infoCardSlot1.Show(cardItem, InfoCardController.InfoCardModes.ControlMode);
        cardSlot1 = cardItem;
        changeButtonLabel1.text = Localization.instance.Get("#CHANGE");

        changeButtonLabel2.text = Localization.instance.Get("#ADD");
        _infoCardSlot2.Hide();
        cardSlot2 = null;

        hideForecastPanel();
        EnableSecondCard(true);

        evolChangeButton1Big.enabled = false;
    }

    public void ShowAnimation(Card cardItem1, Card cardItem2)
    {
        // The animation is parented to panelController's object. The slot info cards are hidden
        // while it plays, and the evolution itself starts only in EndAnimationHandler.
        GameObject temp = NGUITools.AddChild(panelController.gameObject, animPrefab);
        EvolvAnimController anim = temp.GetComponent<EvolvAnimController>();
        anim.cardItem1 = cardItem1;
        anim.cardItem2 = cardItem2;
        anim.EventEndAnimation += EndAnimationHandler;

        _infoCardSlot1.gameObject.SetActiveRecursively(false);
        _infoCardSlot2.gameObject.SetActiveRecursively(false);

        TutorialManager.Instance.PrefabHide();

        AudioManager.Instance.PlayGUISound("EvolutionSFX");
    }

    private void EndAnimationHandler(object sender, EventArgs e)
    {
        // The evolution uses whatever cards are in the slots when the animation ends, and
        // Evolution_Done receives the finished transaction.
        ProfileManager.Instance.EvolutionCard(cardSlot1, cardSlot2).Done += Evolution_Done;
    }

    private void Evolution_Done(com.fenbenix.td.transaction.ITransaction sender)
    {
        // Detaching first makes this handler run once per transaction. On error it returns without
        // clearing the slots.
        sender.Done -= Evolution_Done;
        
        if(sender.Error != null)
            return;
        
        // The transaction result is the key of the new card in BufferCollection.
        string key = (sender.GetResult() as com.fenbenix.td.transaction.ReturnActionResult).Return;
        var c = ProfileManager.Instance.Profile.BufferCollection[key];
        
        infoCardController.Show(c, InfoCardController.InfoCardModes.ForgeModeFX);

        // The stats bar compares the result with whichever slot card ranks higher by CompareTo,
        // taking slot two on a tie.
        ShowStatsInfoBar((cardSlot1.CompareTo(cardSlot2) > 0)?cardSlot1:cardSlot2, c);

        // Clear runs only after the slot cards have been read for the evolution and the stats bar.
        Clear();
        TutorialManager.Instance.PrefabShow();

        // Removing before adding keeps a single subscription even if several evolutions finish
        // before Collect is pressed.
        infoCardController.EventCollect -= HandleCollect;
        infoCardController.EventCollect += HandleCollect;
        infoCardController.CollectButtonClickEvent -= CollectButtonClick;
        infoCardController.CollectButtonClickEvent += CollectButtonClick;
    }

    public void ShowStatsInfoBar(Card startCard, Card resultCard)
    {
        if (_infoController != null)
        {
            _infoController.Destroy();            
        }

        GameObject temp = NGUITools.AddChild(panelController.gameObject, statsInfoBarPrefab);
        // Fixed spot under panelController, at local z -1181.
        temp.transform.localPosition = new Vector3(0, -180, -1181);

        _infoController = temp.GetComponent<StatsInfoBarController>();
        _infoController.ShowDifferenceStats(startCard, resultCard);
    }

    private void CollectButtonClick(object sender, EventArgs e)
    {
        if (_infoController != null)
        {
            _infoController.Hide();
        }

        infoCardController.CollectButtonClickEvent -= CollectButtonClick;
    }

    private void HandleCollect(object sender, EventArgs e)
    {
        infoCardController.EventCollect -= HandleCollect;
        TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "EvolCollectButton");
    }

    private void SplitDialogResult(object sender, ResultEventArgs e)
    {
        TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "EvolSplitButton");

        // The tutorial trigger fires before the button check, so cancelling still counts as
        // pressing split.
        if(e.ClikedButton == "ButtonLeft")
            return;
        
        if (cardSlot1 != null && cardSlot2 != null)
        {
           ShowAnimation(cardSlot1, cardSlot2);
        }
    }

    private void okSelectorClickHandler(object sender, EventArgs e)
    {
        // Only the first selected card is taken. A pick for slot one resets slot two; a pick for
        // slot two disables the big second button's collider.
        if (scController.selectedArray.Count > 0)
        {
            if ((currentSlotName == "EvolChangeButton1") || (currentSlotName == "EvolChangeButton1Big"))
            {
                Card CardItem = scController.selectedArray[0];
                cardSlot1 = CardItem;
                _infoCardSlot1.Show(CardItem, InfoCardController.InfoCardModes.ControlMode);
                changeButtonLabel1.text = Localization.instance.Get("#CHANGE");

                cardSlot2 = null;
                changeButtonLabel2.text = Localization.instance.Get("#ADD");
                _infoCardSlot2.Hide();

                hideForecastPanel();
                EnableSecondCard(true);

                evolChangeButton1Big.enabled = false;
            }
            else if ((currentSlotName == "EvolChangeButton2Big") || (currentSlotName == "EvolChangeButton2"))
            {
                Card CardItem = scController.selectedArray[0];
                cardSlot2 = CardItem;
                _infoCardSlot2.Show(CardItem, InfoCardController.InfoCardModes.ControlMode);
                changeButtonLabel2.text = Localization.instance.Get("#CHANGE");

                evolChangeButton2BigCollider.enabled = false;
            }
        }

        // This runs whether or not anything was picked.
        scController.transform.localPosition = new Vector3(0.0f, -5000.0f, -600.0f);
        currentSlotName = string.Empty;

        if (cardSlot1 != null && cardSlot2 != null)
        {
            showForecastPanel();

            // Forecast of the result: a new card with slot one's Key, FuseLevel 1 and EvolLevel
            // equal to the two slots' levels summed and clamped to 1..3. For example, 0 and 0 give
            // 1, 1 and 2 give 3, and 2 and 2 give 3 plus the twoOnTwoEvolution bonus.
            Card forecastCard = Card.Create(cardSlot1.Key);
            forecastCard.FuseLevel = 1.0f;
            forecastCard.EvolLevel = Mathf.Clamp(cardSlot1.EvolLevel + cardSlot2.EvolLevel, 1, 3);
            if (cardSlot1.EvolLevel == 2 && cardSlot2.EvolLevel == 2)
                forecastCard.EvolBonus = forecastCard.Params.ForgeParams.twoOnTwoEvolution;

            int price = forecastCard.Params.GetEvolPrice();
            // The split button is enabled even when silver is short. In that case
            // splitButtonHandler shows the not-enough-silver message.
            splitButton.isEnabled = true;

            _enoughSilver = ProfileManager.Instance.Profile.Silver >= price;
            moneyLabel.text = price.ToString();

            // The percent always reads the setting for evolution level 2 and adds EvolBonus. The
            // int cast drops any fraction.
            int evlvPrcnt = (int)(forecastCard.Params.ForgeParams.GetSettingsByEvolLevel(2).increasePercent + forecastCard.EvolBonus);
            forecastLabel.text = Localization.instance.Get("#FORECAST") + ": \n" + Localization.instance.Get("#EVOLUTION_LABEL") + ": "
                + "[b33c15]" + forecastCard.EvolLevel.ToString() + "[000000]" + "\n" + Localization.instance.Get("#EFFICIENCY")
                + ": [b33c15]+" + evlvPrcnt.ToString("0") + "%[000000]";

            // The card with the higher EvolLevel, or with equal levels the higher FuseLevel,
            // becomes the source and the other the second argument. By default both are clones of
            // the slot cards, but a swap uses the slot cards themselves.
            Card sourceCard = cardSlot1.Clone() as Card, bonesCard = cardSlot2.Clone() as Card;
            if (cardSlot1.EvolLevel < cardSlot2.EvolLevel)
            {
                sourceCard = cardSlot2;
                bonesCard = cardSlot1;
            }
            else if (cardSlot1.EvolLevel == cardSlot2.EvolLevel && cardSlot1.FuseLevel < cardSlot2.FuseLevel)
            {
                sourceCard = cardSlot2;
                bonesCard = cardSlot1;
            }

            // The stat difference line is added only when the percent is positive.
            if (evlvPrcnt > 0)
            {
                forecastLabel.text += "\n(" + ForgeHelper.GetDifferenceStatsString(sourceCard, ForgeHelper.GetEvolForecastCard(sourceCard, bonesCard)) + ")";
            }
        }

        TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "EvolInfoBtn");
    }

    private void EnableSecondCard(bool enable)
    {
        // When disabled, the small second button is deactivated, the big one is faded to alpha 0.3
        // and its collider is turned off.
        evolChangeButton2.SetActiveRecursively(enable);
        Color c = evolChangeButton2BigSprite.color;
        c.a = (enable) ? 1.0f : 0.3f;
        evolChangeButton2BigSprite.color = c;
        evolChangeButton2BigCollider.enabled = enable;
    }
}
