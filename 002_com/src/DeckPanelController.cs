/*
 * Coordinates the deck panels found among its children. Awake wires each deck's card, drag and
 * drop callbacks back to this object, widens each deck's collider from its card background, and
 * aligns the grandparent's tweens with the decks' final positions. Selecting a card turns into a
 * game play state change on the GameManager, and info requests open the shared info card. Every
 * card event other than None is then forwarded to all decks. The card being dragged is kept here:
 * it is set on drag and cleared on drop, on deselect and on some GameManager state changes heard
 * through onStateChanged, which is unsubscribed in OnDestroy.
 */
using com.fenbenix.td.core;
using UnityEngine;
using System;
using System.Collections.Generic;

public class DeckPanelController : Mediator
{
    public int CardsNum;
    public GameObject deckCardPrefab;
    public GameObject infoCardPrefab;
    public float CardWidth = 57;
    public float CardHeight = 68;
    public CardCategories cardsCategory;
    public Vector3 startPosition;

    //Параметры Drag And Drop
    public Vector2 dragCardThreshold = new Vector2(25, 35);
    public Vector3 dragCardOffsetFromFinger = new Vector3(0, 40, -50);

    private UIGrid _cardsGrid;

    private SessionDeckCardUIButton _dragCard;

    private SessionDeckCardUIButton _selectedCard;

    /// <summary>
    /// Card currently held by a drag, or null.
    /// </summary>
    public SessionDeckCardUIButton DragCard
    {
        get { return _dragCard; }
    }

    public InfoCardController infoCardController;

    private List<SessionDeckUIPanelController> _decksList;

    public List<SessionDeckUIPanelController> DeckList
    {
        get { return _decksList; }
    }

	public override void Awake ()
	{
        // The base Mediator setup is skipped when Application.isPlaying is false, while the deck
        // wiring below still runs.
        if (Application.isPlaying)
            base.Awake();

        // Filled once here, so decks added later are not wired. GetComponentsInChildren without
        // includeInactive finds only active children.
        _decksList = new List<SessionDeckUIPanelController>(GetComponentsInChildren<SessionDeckUIPanelController>());
       
        _infoCardMode = InfoCardController.InfoCardModes.InfoMode;
        // GameManager.Instance is used here without the GameManager.Exists check that OnDestroy
        // makes.
        GameManager.Instance.onStateChanged += GameStateHasChanged;

        foreach (var controller in _decksList)
        {
            // Assigned with = rather than +=, so this controller replaces any earlier card
            // delegate, whereas the drag and drop handlers below are added.
            controller.deckCardDelegate = DeckCardSentEventHandler;
            controller.parentDeckController = this;
            controller.InitializeWithDeck();
            controller.onDragCardDelegate += DragHandler;
            controller.onDropCardDelegate += DropHandler;

            Transform cont = controller.transform.FindChild("Cards");
            if (cont != null)
            {
                RubberDeckBackground rd = cont.GetComponent<RubberDeckBackground>();
                if (rd != null)
                {
                    // The CalcRubber result becomes the collider width, and the centre is set to
                    // half of it so the box starts at the deck's local x 0. For example, 200 gives
                    // size.x 200 and center.x 100, covering x 0 to 200.
                    float res = rd.CalcRubber();

                    BoxCollider bc = controller.GetComponent<BoxCollider>();
                    if (bc != null)
                    {
                        bc.size = new Vector3(res, bc.size.y, bc.size.z);
                        bc.center = new Vector3(res / 2, bc.center.y, bc.center.z);
                    }
                }
            }
        }

        EqualizationStruct es = GetComponent<EqualizationStruct>();
        if (es != null)
        {
            // Called once, after the loop above has set up every deck.
            es.ResetupPosition();
        }

        // This is a separate second pass, so the tweens read each deck's localPosition after
        // ResetupPosition has run.
        foreach (var controller in _decksList)
        {
            // The tween container is looked up on the grandparent transform, again for each deck.
            UITweenContainer c = transform.parent.parent.GetComponent<UITweenContainer>();
            if (c != null)
            {
                foreach (UITweenContainer.TargetTweenVector3 t in c.vector3Tweens)
                {
                    if (null != t.target && t.target.gameObject == controller.gameObject)
                    {
                        // Both ends of the x tween are pinned to the deck's current x, so the
                        // tween moves the deck only vertically. An empty deck also gets its end y
                        // set to -80.
                        t.from.x = controller.transform.localPosition.x;
                        t.to.x = controller.transform.localPosition.x;
                        if (controller.DeckCards.Count == 0)
                        {
                            t.to.y = -80.0f;
                        }
                    }
                }
            }
        }

        // Only the local z changes, to -120; x and y are kept.
        infoCardController.transform.localPosition = new Vector3(infoCardController.transform.localPosition.x, infoCardController.transform.localPosition.y, -120.0f);
    }

    public override void Start()
    {
        base.Start();
        infoCardController.Hide();
    }

    public void DragHandler(object dragObject, System.EventArgs e)
    {
        // Any sender that is not a SessionDeckCardUIButton becomes null through the as cast.
        _dragCard = dragObject as SessionDeckCardUIButton;
    }

    public void DropHandler(object dragObject, System.EventArgs e)
    {
        _dragCard = null;
    }

    public void UpdateDeckPanelWithDeck()
    {
        foreach (var controller in _decksList)
        {
            controller.UpdateWithDeck();
        }
    }

    private SessionDeckCardUIButton deckCardSelected;
    private InfoCardController.InfoCardModes _infoCardMode;

    /// <summary>
    /// Handles a card event raised by any deck. For Select, the card's category picks the play
    /// state: Tower gives BuildingTower, Enchant gives ApplyingEnchant and Magic gives
    /// ApplyingMagic, each with the card item as argument. Other categories change nothing. A
    /// Select with no GameManager falls into the else branches, and none of them match Select.
    /// </summary>
    public void DeckCardSentEventHandler(object sender, DeckCardEventArgs evtArgs)
    {        
        SessionDeckCardUIButton card = sender as SessionDeckCardUIButton;
        if (null != card)
        {
            if ((evtArgs.CardEvent == DeckCardEvents.Select) && GameManager.Exists)
            {                
                if (card.cardCategory == CardCategories.Tower)
                    GameManager.Instance.SetPlayState(GamePlayStates.BuildingTower, new EntitySelectedEventArgs(card.cardItem));
                if (card.cardCategory == CardCategories.Enchant)
                    GameManager.Instance.SetPlayState(GamePlayStates.ApplyingEnchant, new EntitySelectedEventArgs(card.cardItem));
                if (card.cardCategory == CardCategories.Magic)
                    GameManager.Instance.SetPlayState(GamePlayStates.ApplyingMagic, new EntitySelectedEventArgs(card.cardItem));
            }
            else if (evtArgs.CardEvent == DeckCardEvents.Info)
            {
                // Info clears the play state before showing the info card at the card's check
                // sprite. InfoTablet shows the card without touching the play state.
                GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty);
                infoCardController.Show(card.cardItem, _infoCardMode, card.CardButton.checkSprite.transform);
            }
            else if (evtArgs.CardEvent == DeckCardEvents.InfoTablet) 
            {
                infoCardController.Show(card.cardItem, _infoCardMode, card.CardButton.checkSprite.transform);
            }
            else if (evtArgs.CardEvent == DeckCardEvents.Deselect)
            {
                _dragCard = null;
                GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty);
            }
            else if (evtArgs.CardEvent == DeckCardEvents.UnInfo)
            {
                infoCardController.Hide();
            }
        }

        // This runs even when the sender is not a card.
        if (evtArgs.CardEvent != DeckCardEvents.None)
        {
            // пересылаем событие моста остальным деки для того, чтобы они сняли выделение
            foreach (var deckPanel in _decksList)
            {
                // The sending deck is included in this loop as well.
                deckPanel.DeckCardSentEventHandler(sender, evtArgs);
            }
        }
    }

    private void OnDestroy()
    {
        if(GameManager.Exists)
            GameManager.Instance.onStateChanged -= GameStateHasChanged;
    }

    /// <summary>
    /// The state is cast to GamePlayStates, so the sender must be that enum. BuiltTower refreshes
    /// every deck. Entering ApplyingMagic or ApplyingEnchant drops the drag card. TalkNotification
    /// drops it only when the event args report that the previous state was also TalkNotification.
    /// </summary>
    private void GameStateHasChanged(object state, System.EventArgs e)
    {
        if((GamePlayStates)state == GamePlayStates.BuiltTower)
        {
            foreach(var controller in _decksList)
            {
                controller.UpdateWithDeck();
            }
        }
        else if ((GamePlayStates)state == GamePlayStates.TalkNotification)
        {
            if (e is GamePlayStateEventArgs)
            {
                GamePlayStateEventArgs a = (GamePlayStateEventArgs)e;
                if (a.prevState == GamePlayStates.TalkNotification)
                {
                    _dragCard = null;
                }
            }                
        }
        else if ((GamePlayStates)state == GamePlayStates.ApplyingMagic || (GamePlayStates)state == GamePlayStates.ApplyingEnchant)
        {
            _dragCard = null;
        }
    }
}
