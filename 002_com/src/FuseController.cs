/*
 * Runs the fuse panel. The player picks one main card and several material cards through a shared
 * CardSelector, sees a forecast of level, efficiency and price, and then confirms. The fuse
 * request goes to the server through ProfileManager, and the returned card starts a
 * FuseAnimationController; when that ends, the result card and its stat changes are shown and the
 * panel is cleared. currentSlotName carries which slot the selector fills from changeButtonHandler
 * to okSelectorClickHandler. The text of changeButtonLabel2 doubles as the flag that material
 * cards are chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.render;
using UnityEngine;

public class FuseController : MonoBehaviour
{
	public GameObject infoCardPrefab;
	public Transform infoCardPos;
	/// <summary>
	/// Info card showing the chosen main card; created in Awake under infoCardPos.
	/// </summary>
	private InfoCardController _infoMainSlot;
	
	/// <summary>
	/// Card being fused into; null means no main card is chosen, which keeps materials from being
	/// picked.
	/// </summary>
	private Card _mainCard;
	
	private StatsInfoBarController _infoController;
	/// <summary>
	/// Clone of _mainCard taken just before the fuse request and used as the animation's starting
	/// state.
	/// </summary>
	private Card _sourceCard;
	/// <summary>
	/// Card returned by the server, looked up by id in the buffer collection.
	/// </summary>
	private Card _resultCard;
	
    public GameObject mediumCardPrefab;
	public Transform[] slotPosList;
    public UISprite[] framesList;
	private MediumCardController[] _slotList;
	
	public CardSelector scController;
	
	public UILabel changeButtonLabel1;
	public UILabel changeButtonLabel2;
	
	public UIButtonMessage changeButton1;
	public UIButtonMessage changeButton2;

    public UIPanelController panelController;
	public UIPanelController thisPanelController;
	
	public InfoCardController infoCardController;
	
	public UILabel forecastLabel;
	public UILabel moneyLabel;

	public TweenPosition forecastBgTP;
	public TweenPosition forecastLabelTP;
	public UIButton splitButton;
	
	public GameObject animPrefab;
	public GameObject statsInfoBarPrefab;

    private GameEntitiesSL _towerSL;
	
	/// <summary>
	/// Name of the button that opened the selector; okSelectorClickHandler uses it to choose which
	/// slot to fill, then resets it to empty.
	/// </summary>
	private string currentSlotName;
	/// <summary>
	/// Material cards in slot order, strongest first; only the first numCards are fused.
	/// </summary>
	private List<Card> _selectedCardsList;	
	public UIPanelManager panelManager;
	
	/// <summary>
	/// Set by comparing the forecast price with the profile's silver; it decides between the split
	/// confirm dialog and the not-enough-silver dialog.
	/// </summary>
	private bool _enoughSilver;
	
	/// <summary>
	/// Card handed in through FillCardSlot; while set, the next panel activation or deactivation
	/// consumes it instead of clearing the panel.
	/// </summary>
	private Card tempCardItem;
	
	/// <summary>
	/// Sum of the fuse power of every selected material card; the forecast level is computed from
	/// it.
	/// </summary>
	private float allPower;
	/// <summary>
	/// Number of material cards actually used, trimmed at the first card that reaches the level
	/// limit.
	/// </summary>
	private int numCards;
	
	void Awake()
	{
		_enoughSilver = false;
		forecastBgTP.enabled = false;
		forecastLabelTP.enabled = false;
		
		_infoMainSlot = (Instantiate(infoCardPrefab) as GameObject).GetComponent<InfoCardController>();
        _infoMainSlot.transform.parent = infoCardPos;
        _infoMainSlot.transform.localPosition = Vector3.zero;
        _infoMainSlot.transform.localScale = Vector3.one;
		
        _slotList = new MediumCardController[slotPosList.Length];
		_selectedCardsList = new List<Card>(slotPosList.Length);
		
        for (int i = 0; i < slotPosList.Length; i++)
        {
            _slotList[i] = (Instantiate(mediumCardPrefab) as GameObject).GetComponent<MediumCardController>();
            _slotList[i].transform.parent = slotPosList[i];
            _slotList[i].transform.localPosition = Vector3.zero;
            _slotList[i].transform.localScale = Vector3.one;
            // The info click opens the shared info card for that slot's card.
            _slotList[i].Click += HandleSlotClick;
            _slotList[i].InfoClick += HandleSlotInfoClick;
            _slotList[i].checkOnClick = false;
			_slotList[i].LockVisible = false;
        }
	}

    void HandleSlotInfoClick(object sender, EventArgs e)
    {
        MediumCardController controller = sender as MediumCardController;
        if (infoCardController != null)
        {
            infoCardController.Show(controller.Card, InfoCardController.InfoCardModes.InfoMode, controller.borderSprite.transform);
        }
    }

    void HandleSlotClick(object sender, EventArgs e)
    {        
    }
	
	void Start() {
		_infoMainSlot.SetMode(InfoCardController.InfoCardModes.ControlMode);

        // Both panels share the same handlers, so switching either one in or out attaches or
        // detaches the selector's OK handler.
        panelController.EventDeactivated += HandlePanelEventDeactivated;
        thisPanelController.EventDeactivated += HandlePanelEventDeactivated;

        thisPanelController.EventStartActivating += HandlePanelEventActivating;
		panelController.EventStartActivating += HandlePanelEventActivating;

		// Clear runs before the injected card is applied, so a card passed through FillCardSlot
		// before Start still ends up in the main slot.
		Clear();
		if (tempCardItem != null)
		{
			InnerFillCardSlot(tempCardItem);
		}
	}
	
	void HandlePanelEventActivating(object sender, EventArgs e)
	{
        // The selector is shared, so its OK handler is attached only while this panel is active
        // and is removed in HandlePanelEventDeactivated.
        scController.pressOK += okSelectorClickHandler;
		if (tempCardItem != null)
		{
			tempCardItem = null;
		}
		else
		{
			Clear();
		}

        TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "FusePanel");
	}
	
	void HandlePanelEventDeactivated(object sender, EventArgs e)
	{
        scController.pressOK -= okSelectorClickHandler;		
        if (tempCardItem == null)
		{
			Clear();
		}
		else {
			tempCardItem = null;
		}
	}

    // Очистить
    public void Clear()
    {
		// Returns the panel to its empty state: both labels read #ADD, the main button is usable,
		// there is no main card, the forecast is reset and the material area is dimmed.
		hideCards();
		changeButtonLabel1.text = Localization.instance.Get("#ADD");
		changeButtonLabel2.text = Localization.instance.Get("#ADD");
		changeButton1.enabled = true;
        changeButton1.GetComponent<UIImageButton>().enabled = true;
        changeButton2.collider.enabled = true;		
		_infoMainSlot.Hide();
		_mainCard = null;
		hideForecastPanel();
        EnableFuseCards(false);
    }
	
	public void changeButtonHandler(GameObject  go)
	{
		// The clicked button's name decides the mode: ChangeButton1 and ChangeButton1Big pick the
		// main card, and any other name picks materials.
		currentSlotName = go.name;
		
        scController.selectedArray.Clear();
        List<CardCategories> includeCategories = new List<CardCategories>();
        int result = 0;
        string errorStr = "#FORGE_ERROR2";
		
		AudioManager.Instance.PlayGUISound("Click_Arrow");
		
        // выбираем желаемый
        if (currentSlotName == "ChangeButton1" || currentSlotName == "ChangeButton1Big")
        {
            includeCategories.Add(CardCategories.Tower);
            includeCategories.Add(CardCategories.Magic);

            // For the main card, cards with rarity None are excluded by Id, and the current main
            // card's Id goes in the second exclude list.
            var _freeCards = ProfileManager.Instance.Profile.CurrentCollection.Values.Where((ci) => ci.Params.Rarity == CardRarity.None).ToList();
			List<string> excludeCardIdsList = new List<string>();
			List<string> excludeKeysList = new List<string>();
			if (_mainCard != null)
			{
				excludeKeysList.Add(_mainCard.Id);
			}
			foreach (Card card in _freeCards)
			{
				excludeCardIdsList.Add(card.Id);
			}
			result = scController.StartSelectorByKeyWithExceptionForFuseTarget(1, includeCategories, excludeCardIdsList, excludeKeysList);
            errorStr = "#FORGE_ERROR3";
        }
        else
        {
            // Materials can be chosen only once a main card is set.
            if (_mainCard == null)
			{
                return;
			}
			// Materials must share the main card's category (Tower, otherwise Magic) or be Enchant
			// cards.
			if (_mainCard.Params.Category == CardCategories.Tower)
			{
				includeCategories.Add(CardCategories.Tower);
			}
			else
			{
				includeCategories.Add(CardCategories.Magic);
			}
			includeCategories.Add(CardCategories.Enchant);
			
			List<string> excludeCardIdsList = new List<string>();
			
			// The main card itself is excluded, and so is every permanent card that is the only
			// one of its key in the collection; a permanent card whose key appears twice stays
			// selectable.
			excludeCardIdsList.Add(_mainCard.Id);
			//Проходим по всем картам юзера, выбираем ВЕЧНЫЕ без дубликатов и добавляем в список исключений
			foreach (var cardItem in ProfileManager.Instance.Profile.CurrentCollection.Values)
			{
				//Берем только вечные карты
                if (cardItem.Params.CardSL.lastIsPermanent && (object)cardItem != (object)_mainCard)
				{
					//Проверяем, есть ли у юзера другая карта с тем же ключом
					if (!ProfileManager.Instance.Profile.CurrentCollection.Values.Any((c) => c.Key == cardItem.Key && (object)c != (object)cardItem))
					{
						excludeCardIdsList.Add(cardItem.Id);
					}
				}
			}
			
            // Cards already in a slot are passed as the second exclude list.
            List<string> excludeKeysList = _slotList.Where(sl => sl.Card != null).Select(s => s.Card.Id).ToList();

            // Opens the selector with a count of 6; a result of 0 means nothing could be offered.
            result = scController.StartSelectorByKeyWithExceptionForFuse(6, includeCategories, excludeCardIdsList, excludeKeysList);
        }
		
        // On a non-zero result the selector is moved into view; otherwise an error box is shown,
        // with a shop button only when the shop is open.
        if (result != 0)
		{
			scController.transform.localPosition = new Vector3(0, 0, -25);
		}
		else
		{
			// Открыта ли шоп панель
			if (ProfileManager.Instance.Profile.ShopOpened())
			{
				MessageBoxManager.Instance.Show(Localization.instance.Get("#FORGESPANEL"),
					                                Localization.instance.Get(errorStr), Localization.instance.Get("#OK"), null,
					                                Localization.instance.Get("#SHOPPANEL"), dialogButtonHandler, true);
			}
			else
			{
				MessageBoxManager.Instance.Show(Localization.instance.Get("#FORGESPANEL"), Localization.instance.Get(errorStr), null, Localization.instance.Get("#OK"), null, dialogButtonHandler, true);
			}
		}
        TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, currentSlotName);
    }

	public void splitButtonHandler(GameObject go)
	{
		// The second label reading #CHANGE means material cards are in the slots, so this text
		// acts as the ready flag.
		if (_mainCard != null && changeButtonLabel2.text == Localization.instance.Get("#CHANGE"))
		{
			if (_enoughSilver)
			{
				// During the tutorial the confirm dialog is skipped, and the fuse proceeds as if
				// the right button had been pressed.
				if (!TutorialManager.Instance.isShown)
				{
					MessageBoxManager.Instance.Show(Localization.instance.Get("#FUSE_SPLIT_TITLE"), Localization.instance.Get("#FUSE_SPLIT_MESSAGE"), Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#YES"), SplitDialogResult, false);
				}
				else
				{
					SplitDialogResult(this, new ResultEventArgs("ButtonRight"));
				}
			}
			else
			{
				if (ProfileManager.Instance.Profile.ShopOpened())
				{
					MessageBoxManager.Instance.Show(Localization.instance.Get("#FUSE_SPLIT_TITLE"), Localization.instance.Get("#FUSE_NOT_ENOUGH_SILVER"), null, Localization.instance.Get("#OK"), null, BuySilver, false);
				}
				else
				{
					MessageBoxManager.Instance.Show(Localization.instance.Get("#FUSE_SPLIT_TITLE"), Localization.instance.Get("#FUSE_NOT_ENOUGH_SILVER"), null, Localization.instance.Get("#OK"), null, BuySilver, false);
				}
			}
		}
	}

    void dialogButtonHandler(object sender, ResultEventArgs e)
    {
        // The right button of the error box switches the panel manager to panel index 2; the left
        // button or any other value does nothing.
        if (e.ClikedButton == "ButtonLeft") return;
        else if (e.ClikedButton == "ButtonRight")
        {
            panelManager.StartSetCurrentPanel(2);
        }
    }

    void BuySilver(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            // The Money tab can be chosen only once the shop starts activating, so a handler is
            // hooked to the panel about to be shown.
            panelController.Manager.StartSetCurrentPanel("ShopPanel");
            panelController.Manager.NextPanel.EventStartActivating += HandleEventStartActivatingShop;
        }
    }

    void HandleEventStartActivatingShop(object sender, EventArgs e)
    {
        // Selects the shop's Money tab, then detaches itself from CurrentPanel so it fires once.
        panelController.Manager.CurrentPanel.GetComponent<ShopPanelController>().shopTabControl.panelManager.StartSetCurrentPanel("Money");
        panelController.Manager.CurrentPanel.EventStartActivating -= HandleEventStartActivatingShop;
    }

    void SplitDialogResult(object sender, ResultEventArgs e)
    {
        // отправим событие для продолжения TUTORIAL
        TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "FuseSplitButton");
        // The tutorial trigger is sent before the button check, so it fires on cancel too.
        if (e.ClikedButton == "ButtonLeft") return;
        else
        {
            List<Card> sourceCards = new List<Card>();
            for (int i = 0; i < _slotList.Length; i++)
            {
                // Only slots that are filled, within numCards, and have a matching entry in
                // _selectedCardsList are sent to the server.
                if (_slotList[i].Card != null && i < _selectedCardsList.Count && i < numCards)
                {
                    sourceCards.Add(_selectedCardsList[i]);
                }
            }
			
            // Snapshot of the main card taken before the request, because the animation must start
            // from the old level.
            _sourceCard = _mainCard.Clone() as Card;
			
            (ProfileManager.Instance.FuseCard(_mainCard, sourceCards)).Done += Fuse_Done;
			
            TutorialManager.Instance.PrefabHide();
        }
    }

    void Fuse_Done(ITransaction sender)
    {
        sender.Done -= Fuse_Done;
        if (sender.Error != null)
        {
            // Ошибка уже была показана. Ничего не делаем
            return;
        }

        // The transaction returns the new card's id, which is looked up in the buffer collection;
        // the animation starts, and this panel's cards are hidden while it plays.
        ReturnActionResult res = sender.GetResult() as ReturnActionResult;
        string cardId = res.Return;
        _resultCard = ProfileManager.Instance.Profile.BufferCollection[cardId];

        ShowAnimation();
		
		for (int i = 0; i < _slotList.Length; i++)
		{
			_slotList[i].gameObject.SetActiveRecursively(false);
		}
        _infoMainSlot.gameObject.SetActiveRecursively(false);
    }
	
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
	
	private void hideForecastPanel()
	{
		forecastBgTP.transform.localPosition = new Vector3(105, -200, 0);
		forecastLabelTP.transform.localPosition = new Vector3(107, -200, -3);
		splitButton.isEnabled = false;
		_enoughSilver = false;
		moneyLabel.text = "0";
	}
	
	public void ShowAnimation()
	{
		// The animation object is added under panelController, and SetStartData runs before its
		// Start, which it requires. The server level is passed as the animation's upper clamp,
		// along with only the first numCards material cards.
		GameObject newObj = NGUITools.AddChild(panelController.gameObject, animPrefab);
        FuseAnimationController anim = newObj.GetComponent<FuseAnimationController>();
        anim.SetStartData(_resultCard.FuseLevel,
                          _sourceCard,
                          _selectedCardsList.Take(numCards).ToArray());
        anim.EventEndAnimation += EndAnimationHandler;
	}
	
	public void ShowStatsInfoBar(Card startCard, Card resultCard) 
	{
        // Only one stats bar exists at a time; any earlier one is destroyed first.
        if (_infoController != null)
        {
            _infoController.Destroy();
        }
		GameObject newObj = NGUITools.AddChild(panelController.gameObject, statsInfoBarPrefab);
		newObj.transform.localPosition = new Vector3(0f, -180f, -1181f);
        _infoController = newObj.GetComponent<StatsInfoBarController>();
        _infoController.ShowDifferenceStats(startCard, resultCard);
	}

    void EndAnimationHandler(object sender, EventArgs e)
    {
		// _mainCard is kept in a local because Clear below sets it to null.
		Card sourceCard = _mainCard;
        if (infoCardController != null)
		{
			infoCardController.Show(_resultCard, InfoCardController.InfoCardModes.ForgeModeFX);
			
			ShowStatsInfoBar(sourceCard, _resultCard);
			
			Clear();
            TutorialManager.Instance.PrefabShow();
			// Removing each handler before adding it keeps it attached once across several fuses;
			// each handler also detaches itself after firing.
			infoCardController.EventCollect -= HandleCollect;
            infoCardController.EventCollect += HandleCollect;
            infoCardController.CollectButtonClickEvent -= CollectButtonClick;
            infoCardController.CollectButtonClickEvent += CollectButtonClick;
		}
    }

    void CollectButtonClick(object sender, EventArgs e)
    {
        if (_infoController != null)
        {
            _infoController.Hide();
        }
        infoCardController.CollectButtonClickEvent -= CollectButtonClick;
    }

    void HandleCollect(object sender, EventArgs e)
    {
        infoCardController.EventCollect -= HandleCollect;
        TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "FuseCollectButton");   	
    }

    /// <summary>
    /// Методы
    /// </summary>
	public void hideCards()
	{
		// Empties and hides every material slot.
		for(int i=0; i<_slotList.Length; i++)
		{
			_slotList[i].Card = null;
			_slotList[i].gameObject.SetActiveRecursively(false);
		}
	}
	
	public void FillCardSlot(Card cardItem)
	{
		// Remembered so that the next panel activation or deactivation does not clear it.
		tempCardItem = cardItem;
		InnerFillCardSlot(tempCardItem);
	}
	
	public void InnerFillCardSlot(Card cardItem)
	{
		// A null card is ignored and leaves the panel as it is.
		if (cardItem == null) return;
		
        // Choosing a main card drops any materials and forecast, enables the material side and
        // locks the main button.
        changeButtonLabel1.text = Localization.instance.Get("#CHANGE");
        _mainCard = cardItem;
        _infoMainSlot.Show(cardItem, InfoCardController.InfoCardModes.ControlMode);
        EnableFuseCards(true);
		changeButtonLabel2.text = Localization.instance.Get("#ADD");
		hideCards();
		hideForecastPanel();
        changeButton1.enabled = false;
        changeButton1.GetComponent<UIImageButton>().enabled = false;
	}
	
	void okSelectorClickHandler(object sender, EventArgs e)
	{
			Card resultCard = null;
			float oldFuseLevel = 0;
			
			// сортируем массив по силе прокачки
            scController.selectedArray.Sort(delegate(Card x, Card y) { return x.Params.FusePower.CompareTo(y.Params.FusePower); });
            scController.selectedArray.Reverse();
			
			if (scController.selectedArray.Count > 0)
			{
				if (currentSlotName == "ChangeButton1" || currentSlotName == "ChangeButton1Big")
				{
                    InnerFillCardSlot(scController.selectedArray[0]);
                    changeButton1.enabled = false;
                    changeButton1.GetComponent<UIImageButton>().enabled = false;
                    changeButton2.collider.enabled = true;
				}
				else if (currentSlotName == "ChangeButton2" && _mainCard != null)
				{
					// Each selected card is put into a slot, and its power is added in turn to a
					// clone of the main card to find where the level limit is reached.
					allPower = 0;
                    numCards = scController.selectedArray.Count;
					resultCard = _mainCard.Clone() as Card;					
					oldFuseLevel = resultCard.FuseLevel;
					_selectedCardsList.Clear();
					for(int i=0; i<_slotList.Length; i++)
					{
						if (i<scController.selectedArray.Count)
						{
							_slotList[i].gameObject.SetActiveRecursively(true);
							_slotList[i].Card = scController.selectedArray[i];
							allPower += _slotList[i].Card.Params.FusePower;
							resultCard.FuseLevel = resultCard.Params.GetLevelByAddFusePower(_slotList[i].Card.Params.FusePower);
							_selectedCardsList.Add(scController.selectedArray[i]);
                            // numCards is trimmed only once, at the first card whose cumulative
                            // level reaches the limit; e.g. with 4 cards and the limit reached by
                            // the second, numCards becomes 2.
                            if (_mainCard != null && Mathf.FloorToInt(resultCard.FuseLevel) >= _mainCard.Params.RaritySetting.levelLimit && numCards == scController.selectedArray.Count)
                            {
                                numCards = i + 1;
                            }
                            ColorUtils.SetAlpha( _slotList[i].GetComponentsInChildren<UIWidget>(), 1);
                            // Cards past numCards stay visible at half alpha but are not fused;
                            // their info button stays fully opaque.
                            if (i >= numCards)
                            {
                                ColorUtils.SetAlpha( _slotList[i].GetComponentsInChildren<UIWidget>(), 0.5f);
                                ColorUtils.SetAlpha( _slotList[i].infoButton.GetComponentsInChildren<UIWidget>(), 1);
                            }
						}
                        else
                        {
                            _slotList[i].Card = null;
                            _slotList[i].gameObject.SetActiveRecursively(false);
                        }
					}
					changeButtonLabel2.text = Localization.instance.Get("#CHANGE");
				}
			}
			
			// Moves the selector out of view.
			scController.transform.localPosition = new Vector3(0, -5000, -600);
			currentSlotName = string.Empty;
			
			// расчитаем прогноз перековки
			if (_mainCard != null && resultCard != null && changeButtonLabel2.text == Localization.instance.Get("#CHANGE"))
			{
				// The price is computed for numCards cards only, so trimmed cards are not charged.
				showForecastPanel();
				// Выводим деньги
				int fuseForecastPrice = _mainCard.Params.GetFusePrice(numCards);
				_enoughSilver = fuseForecastPrice <= ProfileManager.Instance.Profile.Silver;
                splitButton.isEnabled = true;
				moneyLabel.text = fuseForecastPrice.ToString();
                // The loop left resultCard at its simulated level, so the starting level is
                // restored first; the forecast then comes from allPower, which sums every selected
                // card.
                resultCard.FuseLevel = oldFuseLevel;
                resultCard.FuseLevel = resultCard.Params.GetForecastFuseLevel(allPower);
                int levelUpgrade = resultCard.Params.FuseLevelInt - _mainCard.Params.FuseLevelInt;
                // The efficiency gain is whole levels gained times the forge percentage; e.g.
                // going from level 3 to 5 at 5 per level shows +10%.
                int improvePercent = levelUpgrade * _mainCard.Params.ForgeParams.fuseIncreasePercent;
                // The bracketed hex codes are NGUI inline color tags around the values.
                forecastLabel.text = Localization.instance.Get("#FORECAST") + ": \n " + Localization.instance.Get("#LEVEL") + ": [b33c15]" + resultCard.FuseLevel.ToString("0.##") + "[000000]"
                                    + "\n " + Localization.instance.Get("#EFFICIENCY") + ": [b33c15]+" + improvePercent.ToString("0") + "%[000000]";
                // Stat differences are listed only when at least one level is gained.
                if (improvePercent > 0)
                {
                    forecastLabel.text += "\n(" + ForgeHelper.GetDifferenceStatsString(_mainCard, ForgeHelper.GetFuseForecastCard(_mainCard, _selectedCardsList)) + ")";
                }
			}
			TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "FuseInfoBtn");
	}
	
    private void SortSelectedCards(ref List<Card> selArray) 
    {
        List<Card> sortArray = new List<Card>();
        sortArray.Sort(delegate(Card x, Card y) { return x.Params.FusePower.CompareTo(y.Params.FusePower); });
    }

    void EnableFuseCards(bool enable)
    {
        // Shows or hides the material button and sets the slot frames to full or 0.3 alpha.
        changeButton2.gameObject.SetActiveRecursively(enable);
        for (int i = 0; i < framesList.Length; i++)
        {
            var currentColor = framesList[i].color;
            currentColor.a = enable ? 1 : 0.3f;
            framesList[i].color = currentColor;
        }
    }
}
