/*
 * Builds and drives one strip of session deck cards and keeps each card's state in step with game
 * events; cardsCategory picks the tower deck or, for any other value, the magic deck.
 * InitializeWithDeck creates one button per filled deck slot, parents it under the child UIGrid
 * and wires its drag, drop and send events back here; drag and drop are then relayed to this
 * controller's own onDragCardDelegate and onDropCardDelegate listeners. Gold, stage and game-state
 * changes all act on the shared _deckCards list, either through UpdateAvailableCards or through
 * direct SetState calls. The _interactive flag gates drops onto the panel background. EnableDeck,
 * camera focus, some game states and a delayed coroutine started by UpdateWithDeck all set it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using com.fenbenix.td.model;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;

public class SessionDeckUIPanelController : Mediator {
	[HideInInspector]
	public DeckPanelController	parentDeckController;

	/// <summary>
	/// Added to each card's onDeckCardSentEvent when InitializeWithDeck creates the card, so it
	/// must be assigned before that call; assigning it later does not reach cards that already
	/// exist.
	/// </summary>
	public EventHandler<DeckCardEventArgs>	deckCardDelegate;

	public int		CardsNum;
	public GameObject	deckCardPrefab;
	public GameObject	infoCardPrefab;

	/// <summary>
	/// Tower reads ProfileManager's TowerDeck, and every other value reads MagicDeck, in both
	/// InitializeWithDeck and UpdateWithDeck.
	/// </summary>
	public CardCategories	cardsCategory;
	public Vector3				startPosition;
	public event	EventHandler	onDragCardDelegate;
	public event	EventHandler	onDropCardDelegate;

	public float		CardWidth					= 57.0f;
	public float		CardHeight					= 68.0f;

	public Vector2		dragCardThreshold			= new Vector2(25f, 35f);
	public Vector3		dragCardOffsetFromFinger	= new Vector3(0.0f, 40f, -50f);

	public bool Interactive {
		get { return _interactive; }
	}
	
	public List<SessionDeckCardUIButton> DeckCards {
		get { return _deckCards; }
	}
	
	private UIGrid							_cardsGrid;

	private SessionDeckCardUIButton			_dragCard;
	private SessionDeckCardUIButton			_selectedCard;

	private bool							_interactive				= false;

	/// <summary>
	/// Created on the first InitializeWithDeck. Its order matches the order of filled deck slots,
	/// and UpdateWithDeck relies on that to pair the nth filled slot with the nth button.
	/// </summary>
	private List<SessionDeckCardUIButton>	_deckCards;
	/// <summary>
	/// Registers for game state, play state, modifier field, stage and camera focus events. If a
	/// child named "Background" is found, OnCardDrop is hooked to its drop event so that cards
	/// released over the panel background are handled.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		GameManager.Instance.onStateChanged			+= GameStateHasChanged;
		GameManager.Instance.onPlayStateChanged		+= GamePlayStateHasChanged;
		
		GameManager.Instance.onModFieldValueChanged += ModFieldValueHasChanged;
		
		WavesManager.Instance.onStageChanged		+= CurrentStageHasChanged;

		CameraManager.Instance.onCameraFocusEvent += CameraFocusHasChanged;

		var backGroundCard = SearchForGameObject(info.transform, "Background");
		if (null != backGroundCard)
			UIEventListener.Get(backGroundCard.gameObject).onDrop += OnCardDrop;
	} // Awake

	public override void Start () {
		base.Start ();
	} // Start
	
	/// <summary>
	/// Ignored while the deck is not interactive or when nothing was dragged. A dragged deck card
	/// is deselected first. The dragged object goes in DragDropHandler's first slot, so
	/// onDropCardDelegate listeners receive it as sender.
	/// </summary>
	public void OnCardDrop(GameObject dropGO, GameObject dragGO) {
		if (!Interactive) {
			return;
		}

		if (null == dragGO) {
			return;
		}

		var sessionDeckCard = dragGO.GetComponent<SessionDeckCardUIButton>();
		if (null != sessionDeckCard) {
			sessionDeckCard.SetState(StateEnum.Deselected);
		}

		DragDropHandler(dragGO, dropGO);
	} // OnCardDrop

	/// <summary>
	/// A null stage is ignored. Cards with a card item in the Tower, Magic, Booster or Other
	/// categories go Normal in Battle stages and Explore in any other stage.
	/// </summary>
	public void CurrentStageHasChanged(object sender, StageChangedEventArgs e) {
		if (null != e.CurrentStage) {
			foreach(var deckCard in DeckCards) {
				if (CardCategories.Tower == deckCard.cardCategory && null != deckCard.cardItem) {
					deckCard.SetState(StageType.Battle == e.CurrentStage.type ? StateEnum.Normal : StateEnum.Explore);
				}

				else if (CardCategories.Magic == deckCard.cardCategory || CardCategories.Booster == deckCard.cardCategory || CardCategories.Other == deckCard.cardCategory) {
					if (null != deckCard.cardItem) {
						deckCard.SetState(StageType.Battle == e.CurrentStage.type ? StateEnum.Normal : StateEnum.Explore);
					}
				} // if else
			} // foreach

			// UpdateAvailableCards does not skip Explore, so this follow-up call can move an
			// Explore card to Normal if it is affordable, or to Disabled if it is unaffordable
			// with a cooldown of 0.
			float money = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue;
			UpdateAvailableCards(money, false);
		} // if
	} // CurrentStageHasChanged
		
	public void EnableDeck(bool enable) {
		_interactive = enable;
	}

	/// <summary>
	/// Empty deck slots are skipped without using up an index, so index counts filled slots only.
	/// Calling this again appends a second set of buttons, because the list is reused and never
	/// cleared.
	/// </summary>
	public void InitializeWithDeck() {
		if (null == _deckCards) {
			_deckCards = new List<SessionDeckCardUIButton>();
		}

		// The grid must exist among the children; each new card's info transform is parented to
		// it.
		_cardsGrid = GetComponentInChildren<UIGrid>();

		int index = 0;
		if (CardCategories.Tower == cardsCategory) {
			
			foreach(var deckItem in ProfileManager.Instance.Profile.TowerDeck.Order) {
				if (null != deckItem.Card) {
					var cardObject	= (GameObject)Instantiate(deckCardPrefab, Vector3.zero, Quaternion.identity);
					var cardButton	= cardObject.GetComponentInChildren<SessionDeckCardUIButton>();
			
					cardButton.index							= index;
						
					// Hot keys follow the button's index: index 0 gets Alpha1 and index 2 gets
					// Alpha3.
					cardButton.inputController.key				= KeyCode.Alpha1 + index;
					cardButton.onDragCardDelegate				+= DragHandler;
					// Reparenting first and then resetting local position and scale lets the
					// grid's Reposition lay out every card added so far.
					cardButton.info.transform.parent			= _cardsGrid.transform;
					cardButton.info.transform.localPosition		= Vector3.zero;
					cardButton.info.transform.localScale		= Vector3.one;
					
					_cardsGrid.Reposition();
					
					cardButton.onDeckCardSentEvent				+= deckCardDelegate;
					cardButton.onDropDelegate					+= DragDropHandler;
					// Initialisation runs after the card is wired and parented. The button is then
					// added to the list at the position that matches its index.
					cardButton.InitWithCardItemAndController(deckItem.Card, this);
					_deckCards.Add(cardButton);
						
					index ++;
				} // if
			} // foreach
		} else {
			foreach(var deckItem in ProfileManager.Instance.Profile.MagicDeck.Order) {
				if (null != deckItem.Card) {
					var cardObject	= (GameObject)Instantiate(deckCardPrefab, Vector3.zero, Quaternion.identity);
					var cardButton	= cardObject.GetComponentInChildren<SessionDeckCardUIButton>();
			
					cardButton.index							= index;
						
					// Only the first three magic cards are given keys (Q, W and E); any later card
					// keeps the key set on its prefab.
					switch (index) {
					case 0:
						cardButton.inputController.key				= KeyCode.Q;
						break;
					case 1:
						cardButton.inputController.key				= KeyCode.W;
						break;
					case 2:
						cardButton.inputController.key				= KeyCode.E;
						break;
					} // switch

					cardButton.onDragCardDelegate				+= DragHandler;
					cardButton.info.transform.parent			= _cardsGrid.transform;
					cardButton.info.transform.localPosition		= Vector3.zero;
					cardButton.info.transform.localScale		= Vector3.one;
					
					_cardsGrid.Reposition();
					
					cardButton.onDeckCardSentEvent				+= deckCardDelegate;
					cardButton.onDropDelegate					+= DragDropHandler;
					cardButton.InitWithCardItemAndController(deckItem.Card, this);
					_deckCards.Add(cardButton);
						
					index ++;
				} // if
			} // foreach
		} // if else
	} // InitializeWithDeck

	/// <summary>
	/// Refreshes the existing buttons from the same deck order, without creating new ones. Filled
	/// slots beyond the button count are skipped.
	/// </summary>
	public void UpdateWithDeck() {
		IEnumerable<DeckSlot>	deckIEnumerable;
		if (CardCategories.Tower == cardsCategory) {
			deckIEnumerable = ProfileManager.Instance.Profile.TowerDeck.Order;
		} else {
			deckIEnumerable = ProfileManager.Instance.Profile.MagicDeck.Order;
		} // if else

		int index = 0;
		foreach(var deckItem in deckIEnumerable) {
			if (null != deckItem.Card) {
				if (_deckCards.Count > index) {
					var cardButton = _deckCards[index];
					// A card that is usable and has a cooldown of 0 is switched to Disabled here.
					// That makes the next two checks false, so only its price is refreshed.
					// Example: a Normal card with cooldown 0 ends up Disabled, while a Normal card
					// with cooldown 2 is re-initialised and set Normal again.
					if (cardButton.currentState != StateEnum.Disabled && cardButton.currentState != StateEnum.Locked && cardButton.currentState != StateEnum.Blocked && cardButton.currentState != StateEnum.Cooldown && cardButton.currentState != StateEnum.Blank && cardButton.cooldown == 0) {
						cardButton.SetState(StateEnum.Disabled);
					}
					if (cardButton.currentState != StateEnum.Disabled && cardButton.currentState != StateEnum.Locked && cardButton.currentState != StateEnum.Blocked && cardButton.currentState != StateEnum.Cooldown && cardButton.currentState != StateEnum.Blank) {
						cardButton.InitWithCardItemAndController(deckItem.Card, this);
					}
					// The price is updated whatever the state. On Loading, GameStateHasChanged may
					// later replace it with the pooled entity's gold value.
					cardButton.price = deckItem.Card.Params.PriceInGame;
						
					if (cardButton.currentState != StateEnum.Disabled && cardButton.currentState != StateEnum.Locked && cardButton.currentState != StateEnum.Blocked && cardButton.currentState != StateEnum.Cooldown && cardButton.currentState != StateEnum.Blank) {
						cardButton.SetState(StateEnum.Normal);
					}
				} // if
				index ++;
			} // if
		} // foreach
		// Interaction is turned on only after the "deckPanelActivateTimeout" preference has
		// elapsed, in seconds; each call starts its own coroutine.
		StartCoroutine(ActivateDeckPanelController());
	} // UpdateWithDeck

	/// <summary>
	/// Passes one card's sent event on to every button in the list, the sender included. Senders
	/// that are not deck buttons are ignored.
	/// </summary>
	public void DeckCardSentEventHandler(object sender, DeckCardEventArgs evtArgs) {
		SessionDeckCardUIButton button = sender as SessionDeckCardUIButton;
		if ( null != button ) {
			foreach ( SessionDeckCardUIButton receiver in _deckCards ) {
				receiver.DeckCardSentEventHandler( button, evtArgs );
			} // foreach
		} // if
	} // DeckCardSentEventHandler

	/// <summary>
	/// Relays a card's drag to listeners, keeping the original sender and arguments. Nothing
	/// happens when there are no listeners.
	/// </summary>
	public void DragHandler(System.Object dragObject, System.EventArgs e) {
		if ( null != onDragCardDelegate ) {
			onDragCardDelegate.Invoke(dragObject, e);
		} // if
	} // DragHandler

	/// <summary>
	/// Listeners get only the first argument, as sender, together with empty event arguments; the
	/// second object is not passed on.
	/// </summary>
	public void DragDropHandler(GameObject dropGO, GameObject dragGO) {
		if ( null != onDropCardDelegate ) {
			onDropCardDelegate.Invoke(dropGO, EventArgs.Empty);
		} // if
	} // DragDropHandler

	private IEnumerator ActivateDeckPanelController() {
		yield return new WaitForSeconds(GlobalPreferences.Instance.GetValue("deckPanelActivateTimeout").ToFloat());
		_interactive = true;
	} // ActivateDeckPanelController

	/// <summary>
	/// Only Gold field changes matter. The new gold value is passed with moneyChanged set to true,
	/// so cards that become affordable splash.
	/// </summary>
	private void ModFieldValueHasChanged(object sender, EventArgs e) {
		ModifierField modifierField = (e as ModifierFieldChangeEventArgs).field;
		if ( null != modifierField && ModifierFieldTypes.Gold == modifierField.modType ) {
			UpdateAvailableCards(modifierField.modValue, true);
		} // if
	} // ModFieldValueHasChanged

	// Update available cards
	public void UpdateAvailableCards(float money, bool moneyChanged) {
		// Skips cards that are Locked, Blocked, Cooldown, Blank or FreeBlank. For every other card
		// it refreshes UpkeepLevel from the map by card key, then compares price with money.
		// Example: with price 50 and money 40, a card whose cooldown is 0 goes Disabled; when gold
		// later reaches 60 through ModFieldValueHasChanged, it splashes and returns to Normal.
		if (null != _deckCards) {
			foreach ( SessionDeckCardUIButton cardUIButton in _deckCards ) {
				if (cardUIButton.currentState != StateEnum.Locked && cardUIButton.currentState != StateEnum.Blocked && cardUIButton.currentState != StateEnum.Cooldown && cardUIButton.currentState != StateEnum.Blank && cardUIButton.currentState != StateEnum.FreeBlank) {
					cardUIButton.UpkeepLevel = MapManager.Instance.GetUpkeepLevel(cardUIButton.cardItem.Key); 
					if (cardUIButton.price <= money) {
						// An affordable Selected card keeps its selection; every other affordable
						// card becomes Normal.
						if (cardUIButton.currentState != StateEnum.Selected) {
							// A splash needs both a gold change and a previously Disabled state,
							// so stage changes and loading never splash.
							if (moneyChanged && (cardUIButton.currentState == StateEnum.Disabled || cardUIButton.currentState == StateEnum.Cooldown)) {
								cardUIButton.Splash();
							}
							cardUIButton.SetState(StateEnum.Normal);
						} // if
					} else {
						// An unaffordable card with a cooldown of 0, Selected included, is
						// Disabled. A card with a nonzero cooldown is brought back from Disabled
						// to Normal only on calls that are not gold changes.
						if (0 == cardUIButton.cooldown) {
							cardUIButton.SetState(StateEnum.Disabled);
						}
						else {
							if (!moneyChanged) {
								if (cardUIButton.currentState == StateEnum.Disabled || cardUIButton.currentState == StateEnum.Cooldown) {
									cardUIButton.SetState(StateEnum.Normal);
								} // if
							} // if
						} // if else
					} // if else
				} // if
			} // foreach
		} // if
	} // UpdateAvailableCards
	
	/// <summary>
	/// The state arrives in the sender slot and is cast to GameStates.
	/// </summary>
	private void GameStateHasChanged(object state, EventArgs e) {
		if (GameStates.Loading == (GameStates)state) {
			// Reset for each card, so a card that is neither Tower nor Magic gets no entity.
			GameEntity gameEntity	= null;
			// On Loading, each card that is neither Locked nor Blank borrows a free pooled entity
			// matching its key. The card reads its price and, for magic entities, its cooldown
			// from the entity, then returns it to the same pool.
			if (null != _deckCards) {
				foreach (var cardItemButton in _deckCards) {
					gameEntity	= null;
					if (cardItemButton.currentState != StateEnum.Locked && cardItemButton.currentState != StateEnum.Blank) {
						if (CardCategories.Tower == cardItemButton.cardCategory)  {
							gameEntity	= MapManager.Instance.TowerPool.GetFreeObject(tower => tower.towerType == cardItemButton.cardItem.Key, cardItemButton.cardItem.Key);
						} else if (CardCategories.Magic == cardItemButton.cardCategory) {
							gameEntity	= MapManager.Instance.MagicPool.GetFreeObject(magic => magic.magicType == cardItemButton.cardItem.Key, cardItemButton.cardItem.Key);
						} // else if

						if (null != gameEntity) {
							if (gameEntity.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Gold)) {
								// The gold field may be negative; for example, a field of -30
								// gives a price of 30.
								cardItemButton.price = Mathf.Abs(gameEntity.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue);
							}
							if (GameEntityTypes.Magic == gameEntity.entityType && gameEntity.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Cooldown)) {
								cardItemButton.cooldown = gameEntity.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Cooldown).modValue;
								// originalCooldown keeps the loaded value, since cooldown can
								// later be overwritten by the global magic cooldown.
								cardItemButton.originalCooldown = cardItemButton.cooldown;
							}
							if (CardCategories.Tower == cardItemButton.cardCategory) {
								MapManager.Instance.TowerPool.ReleaseObject((BaseTowerEntity)gameEntity);
							} else if (CardCategories.Magic == cardItemButton.cardCategory) {
								MapManager.Instance.MagicPool.ReleaseObject((BaseMagicEntity)gameEntity);
							}
						} // if
					} // if
				} // foreach
			} // if
		} else if (GameStates.Resume == (GameStates)state) {
			// Cards are set back to Normal only when resuming from a TalkNotification play state.
			if (e is GamePlayStateEventArgs && GamePlayStates.TalkNotification == (e as GamePlayStateEventArgs).prevState) {
				foreach (var card in _deckCards) {
					if (card.currentState != StateEnum.Locked && card.currentState != StateEnum.Blocked && card.currentState != StateEnum.Cooldown && card.currentState != StateEnum.Blank && card.currentState != StateEnum.FreeBlank && card.currentState != StateEnum.Disabled) {
						card.SetState(StateEnum.Normal);
					} // if
				} // foreach
			} // if
		} else if (GameStates.Loaded == (GameStates)state) {
			// Once loaded, availability is checked against the current gold with no splash.
			float money = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue;
			UpdateAvailableCards(money, false);
		} else if (GameStates.Reset == (GameStates)state) {
			// On Reset, usable cards are Disabled and interaction is turned off; a Win also turns
			// interaction off.
			foreach (var cardItemButton in _deckCards) {
				if (cardItemButton.currentState != StateEnum.Locked && cardItemButton.currentState != StateEnum.Blocked && cardItemButton.currentState != StateEnum.Cooldown && cardItemButton.currentState != StateEnum.Blank && cardItemButton.currentState != StateEnum.FreeBlank && cardItemButton.currentState != StateEnum.Disabled) {
					cardItemButton.SetState(StateEnum.Disabled);
				} // if
			} // foreach
			_interactive = false;
		} else if (GameStates.Win == (GameStates)state) {
			_interactive = false;
		} // if else
	} // GameStateHasChanged
	
	/// <summary>
	/// The deck is interactive exactly when the camera is not focused; the sender is expected to be
	/// the CameraManager.
	/// </summary>
	private void CameraFocusHasChanged(object sender, EventArgs e) {
		_interactive = !(sender as CameraManager).Focused;
	} // CameraFocusHasChanged

	private void GamePlayStateHasChanged(object state, EventArgs e) {
		// The states of a card used (tower built, upgrade, spell cast, enchant put on), with its
		// type; the choosing states (BuildingTower, ApplyingMagic) are raised by the card's own
		// Select, so deselecting on them dropped every choice at once.
		if (GamePlayStates.BuiltTower == (GamePlayStates)state || GamePlayStates.UpgradeTower == (GamePlayStates)state || GamePlayStates.ApplyMagic == (GamePlayStates)state || GamePlayStates.ApplyEnchant == (GamePlayStates)state) {
			// Every Selected card is deselected. With entity selection args, the card whose key
			// matches selectedType and whose cooldown is positive enters Cooldown. On ApplyMagic,
			// any other magic card with a positive cooldown that is not already cooling gets the
			// "globalMagicCooldown" value and enters Cooldown.
			foreach (var card in _deckCards) {
				if (card.currentState == StateEnum.Selected) {
					card.SetState(StateEnum.Deselected);
				}
				if ( e is EntitySelectedEventArgs && e != EventArgs.Empty ) {
					// Recharge stays on when no object named "Console" exists; otherwise its
					// ConsoleManager's ActiveRecharge decides.
					bool isRecharge = true;
					GameObject consoleButton = GameObject.Find("Console");
					if(consoleButton) {
						isRecharge = consoleButton.GetComponent<ConsoleManager> ().ActiveRecharge;
					}
					if (((EntitySelectedEventArgs)e).selectedType == card.cardItem.Key && card.cooldown > 0 && isRecharge) {
						card.SetState (StateEnum.Cooldown);
					} else if(GamePlayStates.ApplyMagic == (GamePlayStates)state && CardCategories.Magic == card.cardCategory && card.currentState != StateEnum.Cooldown && card.cooldown > 0 && isRecharge) {
						card.cooldown = GlobalPreferences.Instance.GetValue("globalMagicCooldown").ToFloat();
						card.SetState (StateEnum.Cooldown);
					}// if
				} // if else
			} // foreach
		} else if (GamePlayStates.ApplyingMagic == (GamePlayStates)state) {
			// When a spell is being chosen, every usable card, Selected included, returns to
			// Normal.
			foreach (var card in _deckCards) {
				if (card.currentState != StateEnum.Locked && card.currentState != StateEnum.Blocked && card.currentState != StateEnum.Cooldown && card.currentState != StateEnum.Blank && card.currentState != StateEnum.FreeBlank && card.currentState != StateEnum.Disabled) {
					card.SetState(StateEnum.Normal);
				} // if
			} // foreach
		}
	} // GamePlayStateHasChanged
} // SessionDeckUIPanelController
