/*
 * Runs a five-day daily reward panel. When the panel starts activating, it reads the profile's
 * daily loot and progress, then builds five card slots in the grid. Each slot gets particle
 * effects and a state, kept in lists that share the slot index. When activation ends, the unlock
 * effect plays on today's slot. The button first asks ProfileManager to take the won card, and the
 * completed transaction shows that card in infoCardController. That controller's collect or trade
 * events then switch the panel to its second step, where today's slot turns checked, the next one
 * becomes today, and the button closes the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.model;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;

public class DailyBonusManager : MonoBehaviour {
	
	/// <summary>
	/// Daily loot read from the profile in SetDailyParam; its Cards feed _lootCards.
	/// </summary>
	private com.fenbenix.td.model.Loot _currentLoot;
	
	#region наполнение кусков лута реальными данными
	private List <com.fenbenix.td.model.Card> _lootCards;
	#endregion	
	
	private UIPanelController pan;
	public InfoCardController infoCardController;
	private DailyBonusStates dailyState;
	public UILabel _descrLabel;
	public UILabel _buttonLabel;
	public UILabel _titleLabel;
	public UISprite _buttonIcon;
	public GameObject DailyBonusItemPrefab;
	public UIButtonWithImageController _button;
	private UIGrid grid;
	//---карточки и их состояния---//
	private List <MediumCardController> cardList;
	/// <summary>
	/// Per-slot "fxSetGalochka" effects, indexed like cardList; ShowBuyTalentFX plays the one at
	/// todayWonCard.
	/// </summary>
	private List <ParticleSystem> particlesList;
	/// <summary>
	/// Per-slot "fxBlockedTalentOpen" effects; the one for today's slot plays once activation
	/// completes.
	/// </summary>
	private List <ParticleSystem> particlesUnblockList;
	/// <summary>
	/// Current state of each slot, same index as cardList; ChangeCardState overwrites it, so
	/// callers read the old value from here first and pass it as prevState.
	/// </summary>
	private List <DBCardsStates> statesList;
	//---выигранные карточки---//
	private List <Card> wonCards;
	/// <summary>
	/// Today's slot; its transform position and scale are captured as the starting point of the
	/// info card view.
	/// </summary>
	private MediumCardController wonCardController;
	/// <summary>
	/// Slot after today's, index (todayWonCard + 1) % 5, so after the fifth day it wraps to the
	/// first.
	/// </summary>
	private MediumCardController nextWonCardController;
	private Card wonCard;
	/// <summary>
	/// Index of today's slot from Profile.DailyProgress; lower slots are checked, higher ones
	/// unchecked.
	/// </summary>
	private int todayWonCard;
	
	/// <summary>
	/// The lists are created once here and only cleared on deactivation, and the panel and button
	/// events are subscribed once, so the same instances serve every opening.
	/// </summary>
	void Awake ()
	{
		//функции ожидания событий от панели
		pan = gameObject.GetComponent <UIPanelController>();
		grid = gameObject.GetComponentInChildren<UIGrid>();
		wonCards = new List<Card>();
		cardList = new List<MediumCardController>();
		particlesList = new List<ParticleSystem>();
		particlesUnblockList = new List<ParticleSystem>(); 
		statesList = new List<DBCardsStates>();
		dailyState = DailyBonusStates.FirstStep;
		
		if (pan != null)
		{
			pan.EventStartActivating += HandlePanEventStartActivating;
			pan.EventDeactivated += HandlePanEventDeactivated;
			pan.EventActivated += HandlePanEventActivated;
		}
		
		if (_button != null)
		{
			_button.Click += ButtonClicked;
		}
		ChangeState(DailyBonusStates.FirstStep);
	}
	
	private Vector3 _openedTargetPos;
	private Vector3 _openedTargetLocalScale;
	
	/// <summary>
	/// Relies on the slots built in HandlePanEventStartActivating: unlocks today's slot visually
	/// after the panel has finished opening.
	/// </summary>
	private void HandlePanEventActivated (object sender, System.EventArgs e)
	{
		//запустить анимацию анлока для карточки

			if (particlesUnblockList.Count >= todayWonCard && particlesUnblockList[todayWonCard] != null && !particlesUnblockList[todayWonCard].isPlaying)
				particlesUnblockList[todayWonCard].Play();
		// The lock was turned on for every slot from today onward at creation; only today's is
		// lifted here.
		cardList[todayWonCard].lockSprite.enabled = false;
	}
	
	private void SetDailyParam()
	{
		_currentLoot = ProfileManager.Instance.Profile.Daily;
		
		// When Daily is null, _lootCards keeps whatever it held before.
		if (_currentLoot != null) { _lootCards = _currentLoot.Cards.Values.ToList(); }
		
		todayWonCard = ProfileManager.Instance.Profile.DailyProgress;
	}
	
	
	/// <summary>
	/// Unsubscribing here means the info card events only move this panel forward while it is open.
	/// </summary>
	private void HandlePanEventDeactivated (object sender, System.EventArgs e)
	{
		infoCardController.EventCollect -= CollectCard;
		infoCardController.EventTraidResult -= TraidResult;
		
		ChangeState(DailyBonusStates.FirstStep);
		// The controller sits on a child of the prefab instance, so its parent, the instance root,
		// is destroyed.
		foreach (MediumCardController mcc in grid.GetComponentsInChildren<MediumCardController>()) 
		{
			GameObject.Destroy(mcc.transform.parent.gameObject);
		}		
		// Clearing the lists lets the next opening rebuild them from index 0, keeping the slot
		// indices aligned.
		cardList.Clear();
		statesList.Clear();
		wonCards.Clear();
		particlesList.Clear();
		particlesUnblockList.Clear();
		dailyState = DailyBonusStates.FirstStep;
		
		_currentLoot.ClearProperties();
		_lootCards.Clear();
		todayWonCard = 0;
	}

	private void HandlePanEventStartActivating (object sender, System.EventArgs e)
	{
		// Removing before adding keeps a single subscription even if activation starts again
		// without a deactivation in between.
		infoCardController.EventCollect -= CollectCard;
		infoCardController.EventCollect += CollectCard;
		infoCardController.EventTraidResult -= TraidResult;
		infoCardController.EventTraidResult += TraidResult;
		
		//устанавливаем параметры даблого
		SetDailyParam();

        //выберем выигранную карточку и подготовим анимашку
		
		int next = 0;
		
		//создавать карточки ежедневных наград
		if (grid != null && DailyBonusItemPrefab != null)
		{
			// One slot per day. Example: todayWonCard = 2 gives slots 0 and 1 Checked, slot 2
			// Today, and slots 3 and 4 Unchecked and locked, with next = 3.
			for (int i = 0; i < 5; i++)
			{
				//инстанцируем карточку
				
				MediumCardController card = (Instantiate (DailyBonusItemPrefab) as GameObject).GetComponentInChildren <MediumCardController>();
				cardList.Add(card);
				statesList.Add (DBCardsStates.None);
				// Every slot records the first loot card; only today's slot is given it to
				// display.
				com.fenbenix.td.model.Card wonC = _lootCards[0];
				wonCards.Add(wonC);				
				
				// Slots other than today's get a border sprite chosen by their index; today's
				// keeps the prefab border and shows the card.
				if (i != todayWonCard)
				{
					switch (i) 
					{ 
						case 0: card.borderSprite.spriteName = "base_gray_m"; break;
						case 1: card.borderSprite.spriteName = "base_gray_m"; break;
						case 2: card.borderSprite.spriteName = "base_blue_m"; break;
						case 3: card.borderSprite.spriteName = "base_gray_m"; break;
						case 4: card.borderSprite.spriteName = "base_purple_m"; break;
					}
				}
					
				// Если карточка выиграна сегодня, задать ей свойства как wonCard.
				else
				{
					card.Card = wonC;
				}
					
				//---выставим ей размер и положение---//
				
				card.transform.parent.transform.parent = grid.gameObject.transform;
				card.transform.parent.transform.localScale = new Vector3 (1f, 1f, 1f);
				card.transform.parent.transform.localPosition = new Vector3 (0f, 0f, 0f);

				ParticleSystem ps = (Extensions.Search(card.transform.parent.transform, "fxSetGalochka")).GetComponent <ParticleSystem>();
            	if (ps != null && ps.isPlaying) { ps.Stop(); }
				particlesList.Add (ps);
				
				ParticleSystem psUnblock = (Extensions.Search(card.transform.parent.transform, "fxBlockedTalentOpen")).GetComponent <ParticleSystem>();
            	if (psUnblock != null && psUnblock.isPlaying) { psUnblock.Stop(); }
				particlesUnblockList.Add (psUnblock);
				
				// Card details are hidden, so a slot shows only its day art and number.
				card.infoButton.IsVisible = false;
				card.titleLabel.text = string.Empty;
				card.priceLabel.text = string.Empty;
				card.fuselevelLabel.text = string.Empty;
				card.evolSprite.enabled = false;
				card.currencySprite.enabled = false;
				card.checkOnClick = false;
				
				if (i >= todayWonCard)
				{
					card.lockSprite.enabled = true;
				}
				
				// The art key is built from the index, from "dailyDay0RG" to "dailyDay4RG".
				card.cardSprite.spriteName = GlobalPreferences.Instance.GetRGSprite("dailyDay" + i.ToString() + "RG").ToString();
				
				//поставим в кучку лейбл с номером
				Transform numberLabelTransform = Extensions.Search(card.transform.parent.transform, "DescriptionLabel");
				UILabel numberLabel = numberLabelTransform.GetComponent <UILabel>();
				// Day numbers are shown 1-based.
				numberLabel.text = (i+1).ToString();
				
				//назначим ей состояние
				DBCardsStates state = DBCardsStates.Unchecked;
				if (i < todayWonCard)
				{
					state = DBCardsStates.Checked;
				}

				else if (i == todayWonCard)
				{
					state = DBCardsStates.Today;
				}
				
				 // statesList[i] is still None here, so Checked slots only hide their border, and
				 // the Today slot gets no effect or tween.
				 ChangeCardState (card, state, statesList[i]);
				 
				 //---выставим выигранную карточку---//
				 if (state == DBCardsStates.Today)
				 {
					wonCard = wonCards[i];
					wonCardController = card;
					next = (i + 1) % 5;

				 }
			}
			//обновим грид
			grid.Reposition();
		}
		// If no slot matched todayWonCard, next stays 0.
		nextWonCardController = cardList[next];
	}
	
	/// <summary>
	/// Works in two phases set by dailyState: first take the reward, then close the panel.
	/// </summary>
	private void ButtonClicked (object sender, System.EventArgs e)
	{
		// Если кнопка в состоянии завершения ежедневки, нужно вытащить карточку для отображения
		if (dailyState == DailyBonusStates.FirstStep)
		{
			if (wonCard != null)
			{
				Transform tr = wonCardController.transform;
			    // Captured before the request, because the info card opens from this position and
			    // scale once it completes.
			    _openedTargetLocalScale = tr.localScale;
			    _openedTargetPos = tr.position;
				ProfileManager.Instance.LootTakeCard(wonCard.Id, _currentLoot.Type, true, false).Done += LootTakeCard_Done;
			}
		}
		
		// Если кнопка в состоянии продолжения, нужно просто закрыть окно
		else if (dailyState == DailyBonusStates.SecondStep)
		{
			pan.Back();
		}
	}
	
	//Изменить состояние всего ежедневного бонуса
	private void ChangeState (DailyBonusStates newState)
	{
		// SecondStep needs wonCardController and nextWonCardController, set during activation.
		// Example: with todayWonCard = 4, slot 4 goes from Today to Checked and reverses its
		// tween; slot 0 was Checked, so it becomes Today with the effect and a forward tween.
		dailyState = newState;
		
		// Если состояние - второе (можно возвращаться назад)
		if (newState == DailyBonusStates.SecondStep)
		{
			// Делаем карточку, за сегодняшний бонус, пройденной, а следующую - активной
			ChangeCardState (wonCardController, DBCardsStates.Checked, statesList[cardList.FindIndex(x => x == wonCardController)]);
			ChangeCardState (nextWonCardController, DBCardsStates.Today, statesList[cardList.FindIndex(x => x == nextWonCardController)]);
			
			// Меняем текстовые поля, чтобы юзер мог закрыть окно
			_buttonLabel.text = Localization.instance.Get ("#BTN_CONTINUE");
		}
		
		// Если состояние - первое
		if (newState == DailyBonusStates.FirstStep)
		{
			// Делаем так, чтобы пользователь мог забрать выигранную карточку
			if (_buttonLabel != null)
			{
				_buttonLabel.text = Localization.instance.Get ("#BTN_GATHER");
			}
			
			if (_descrLabel != null && _titleLabel != null)
			{
				_descrLabel.text = Localization.instance.Get ("#DAILY_BONUS_HINT");
				_titleLabel.text = Localization.instance.Get ("#DAILY_BONUS");
			}
		}
	}
	
	private void ChangeCardState (MediumCardController card, DBCardsStates newState, DBCardsStates prevState)
	{
		// FindIndex locates the card's slot; the visual changes below depend on newState and the
		// passed prevState.
		statesList[cardList.FindIndex(x => x == card)] = newState;
		
		// Если новое состояние - отмеченный
		if (newState == DBCardsStates.Checked)
		{
			// Если состояние до этого было "сегодня"
			if (prevState == DBCardsStates.Today)
			{
				// Отключаем твин "сегодня" и бордер с желтым
				card.transform.parent.GetComponent <UITweenContainer>().Play (false);
			}
				// Иначе
			else
			{
				// Отключаем бордер
				card.checkSprite.enabled = false;
			}
			
			// Включаем галочку, делаем прозрачной
			card.transform.parent.GetComponent <UICheckbox>().checkSprite.enabled = true;
			// Checked slots are shown at half opacity with the tick enabled.
			card.transform.parent.GetComponent <UIPanelAlpha>().alpha = 0.5f;
		}
		
		// Если новое состояние - сегодня
		else if (newState == DBCardsStates.Today)
		{
			// выключаем галочку
			card.transform.parent.GetComponent <UICheckbox>().checkSprite.enabled = false;	
			
			// включаем бордер и делаем его желтым
			card.checkSprite.enabled = true;
			
			//Делаем цвета максимально яркими
			UISprite temp = card.borderSprite;
			// White restores the sprite's own colours at full opacity.
			temp.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
			
			UISprite tempcard = card.cardSprite.GetComponent<UISprite>();
			tempcard.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
			
			//запускаем анимацию
			
			if (prevState == DBCardsStates.Checked)
			{
				// The effect and the forward tween run only when a checked slot becomes today
				// again.
				ShowBuyTalentFX();
				card.transform.parent.GetComponent <UITweenContainer>().Play(true);
			}
		}
		
		// Если новое состояние - не отмеченная карточка 
		else
		{
			// Выключаем все дополнительные элементы
			card.transform.parent.GetComponent <UICheckbox>().checkSprite.enabled = false;
			card.checkSprite.enabled = false;
			
			// Делаем непрозрачной
			card.transform.parent.GetComponent <UIPanelAlpha>().alpha = 1.0f;
		}
	}
	
	/// <summary>
	/// Closes the panel the same way as the SecondStep branch of ButtonClicked.
	/// </summary>
	private void ButtonClickedAction() 
	{		
			pan.Back();
	}
	
	public void ShowBuyTalentFX() 
	{
		// Plays only when the list has an entry at todayWonCard that exists and is not already
		// playing.
		if (particlesList.Count >= todayWonCard + 1 && particlesList[todayWonCard] != null && !particlesList[todayWonCard].isPlaying)
			particlesList[todayWonCard].Play();
	}
	
	private bool LootIsNull ()
	{
		return ProfileManager.Instance.Profile.Daily == null;
	}
	
	private void ClearLoot ()
	{
		ProfileManager.Instance.Profile.Daily = null;
	}
	
	/// <summary>
	/// On error it returns silently, leaving the panel in FirstStep so the button can be pressed
	/// again.
	/// </summary>
	private void LootTakeCard_Done(ITransaction sender)
	{
        if (sender.Error != null)
		{
			return;
		}
		
		ReturnActionResult result = sender.GetResult() as ReturnActionResult;
		// The returned value is the key of the taken card in BufferCollection.
		Card card = ProfileManager.Instance.Profile.BufferCollection[result.Return];
		
		infoCardController.Show(card, InfoCardController.InfoCardModes.InfoRewardMode, _openedTargetPos, _openedTargetLocalScale);
		
		// Completing the loot and clearing Daily means the next SetDailyParam finds no daily loot.
		if (!LootIsNull())
		{
			ProfileManager.Instance.LootComplete(true, false);
			ClearLoot();
		}
	}
	
	/// <summary>
	/// Collecting or trading the shown card both end the first step through UpdateCardCount.
	/// </summary>
	private void CollectCard(object sender, System.EventArgs e)
	{
		UpdateCardCount();
	}
	
	private void TraidResult(object sender, ResultEventArgs e)
	{
		UpdateCardCount();
	}
	
	/// <summary>
	/// Example: with 48 cards, a limit of 50 and two cards in Booster loot, 2 + 48 &lt;= 50, so the
	/// description is cleared and the button enabled. In every case the panel then moves to
	/// SecondStep.
	/// </summary>
	private void UpdateCardCount()
	{
		var cardCount = ProfileManager.Instance.Profile.CurrentCollection.Count;
		var cardLimit = ProfileManager.Instance.Profile.CardLimit;
		var limitString = string.Format(Localization.instance.Get("#CARD_COUNT_LABEL"), cardCount, cardLimit);
		// At or above the limit, a notice that no card can be added is appended.
		if (cardCount >= cardLimit)
		{
			limitString += " " + Localization.instance.Get("#U_CANT_ADD_CARD");
		}

		if (_currentLoot.Type == LootTypes.Booster && _currentLoot.Cards.Count + cardCount <= cardLimit)
		{
			_descrLabel.text = string.Empty;
			_button.IsEnabled = true;
		}
		ChangeState(DailyBonusStates.SecondStep);
	}
}
