/*
 * Drives one card slot of an in-session deck as a state machine over StateEnum. SetState is the
 * one place that switches sprites, colliders, the checkbox and the card's position for each state,
 * and every input or game event ends up calling it. NGUI listeners on the card's checkbox pass
 * click, press, drag and drop to the handlers, which first check the parent panel's Interactive
 * flag and then choose a state. Update advances the cooldown countdown and a press-and-hold timer,
 * and GameManager state changes reset the card or show and hide its info button around a pause.
 * Other code learns about the card through onDeckCardSentEvent and the drag and drop delegates,
 * and it sets price, cooldown and UpkeepLevel, which all share one price label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.model;
using com.fenbenix.td.core;
using Object = UnityEngine.Object;

public class SessionDeckCardUIButton : Mediator
{
    /// <summary>
    /// Same shape as OnCardDrop, which is hooked to the listener's onDrop, so the handler passes
    /// the drop target and the dragged object straight through.
    /// </summary>
    public delegate void OnDropDelegate(GameObject dropGO, GameObject dragGO);

    public delegate void OnDragDelegate(GameObject go, Vector2 delta);

    /// <summary>
    /// Inspector list that Awake turns into the _atlases lookup. Each category may appear only
    /// once, because Dictionary.Add throws on a repeated key.
    /// </summary>
    public UIAtlasObject[] Atlases;

    /// <summary>
    /// Maps a category to its atlas. InitWithCardItem swaps the icon atlas only when the card's
    /// category has an entry; otherwise the icon keeps its current atlas.
    /// </summary>
    private Dictionary<CardCategories, UIAtlas> _atlases;

    [HideInInspector]
    public SessionDeckUIPanelController parentDeckController;

    /// <summary>
    /// Raised with DeckCardEvents Press, Select, Deselect, Info, InfoTablet and UnInfo, always with
    /// this card as the sender.
    /// </summary>
    [HideInInspector]
    public event EventHandler<DeckCardEventArgs> onDeckCardSentEvent;

    public event OnDropDelegate onDropDelegate;

    public event OnDragDelegate onDragDelegate;

    /// <summary>
    /// Raised with this card as the sender on each drag step in OnCardDrag that passes the movement
    /// threshold.
    /// </summary>
    public event EventHandler onDragCardDelegate;

    [HideInInspector]
    public bool IsSelected
    {
        // Reads the checkbox rather than _currentState, and is false when Awake found no
        // UICheckbox.
        get { return null != _cardButton && _cardButton.isChecked; }
    }

    [SerializeField]
    private StateEnum _currentState;
    public StateEnum currentState
    {
        get { return _currentState; }
    }

    /// <summary>
    /// Captured in InitWithCardItem before SetState resets the card's y and z.
    /// </summary>
    public Vector3 StartDragPosition
    {
        get { return _startDragPosition; }
        set { _startDragPosition = value; }
    }

    public UICheckbox CardButton
    {
        get { return _cardButton; }
    }

    public bool IsDragging
    {
        get { return _dragging; }
    }

    private BoxCollider _eventCollider;
    private Color _defaultIconColor;
    private Vector3 _defaultPosition;
    private Vector3 _startDragPosition;
    private CardCategories _cardCategory;
    private UISprite _iconSprite;
    private UITweenContainer _splash;
    private UICheckbox _cardButton;
    private UITweener _checkSpriteTween;
    private UISprite _lockSprite;
    private IconTextFieldController _priceTextField;
    private float _price;
    private float _defaultPrice;
    private float _cooldown;
    private float _cooldownCopy;
    private float _currentCooldown;
    private Card _cardItem;
    private UIFilledSprite _cooldownProgressBar;
    private UISprite _unlockedLockSprite;
    private UISprite _blink;
    private UISprite _border;
    private UISprite _evolBlob;

    private UISprite _infoButton;
    private BoxCollider _infoCollider;
    private GameObject _priceContainer;

    private bool _dragging = false;
    /// <summary>
    /// Seconds the card has been held, counted in unscaled time by Update. When it reaches
    /// _holdDelay, the info tablet is raised.
    /// </summary>
    private float _pressTimer;
    private bool _pressed = false;

    public int index;
    public GameObject PriceIncresePref;
    private bool _blocked = false;
    /// <summary>
    /// Set once the pointer enters the screen margin during a drag. Later drag events are ignored
    /// until the next press clears it.
    /// </summary>
    private bool _outOfScreen = false;
    private float _holdDelay;
    public InputController inputController;

    /// <summary>
    /// Compared with the upkeep1Count and upkeep2Count preferences to pick the price tier and the
    /// label color.
    /// </summary>
    private int _upkeepLevel = 0;

    public int UpkeepLevel
    {
        get { return _upkeepLevel; }
        // The label color, and through GetColorByUpkeepLevel the price, is recomputed only in
        // Normal, Selected or Disabled. In other states the value is just stored, and it takes
        // effect when a later state calls GetColorByUpkeepLevel.
        set
        {
            _upkeepLevel = value;
            
            if (_currentState == StateEnum.Normal || 
                _currentState == StateEnum.Selected || 
                _currentState == StateEnum.Disabled)
            {
                Color prevColor = _priceTextField.label.color;
                Color curColor = GetColorByUpkeepLevel();
                // Same orange as the upkeep2 tier in GetColorByUpkeepLevel, so the comparison
                // below can match that tier.
                Color orange = new Color(1, 0.46f, 0);
                // A hint appears only when the tier color changes, and never during a Reset. It
                // reports a price increase when the old color was white, or when it moved from
                // yellow to orange. Any other change, such as orange back to white, shows the
                // decrease text.
                if (prevColor != curColor && GameManager.Instance.currentGameState != GameStates.Reset)
                {
                    showPriceIncreseHint((prevColor == Color.white||(prevColor == Color.yellow && curColor == orange)));
                }
                // GetColorByUpkeepLevel runs a second time here. Besides returning the color, it
                // also rewrites price for the new level.
                _priceTextField.label.color = GetColorByUpkeepLevel();
            }      
        }
    }

    // Use this for initialization
    public override void Awake()
    {
        base.Awake();
        // Subscribed for the object's lifetime. GamePlayStateHasChanged has an empty body.
        GameManager.Instance.onStateChanged += GameStateHasChanged;
        GameManager.Instance.onPlayStateChanged += GamePlayStateHasChanged;

        _atlases = new Dictionary<CardCategories, UIAtlas>();

        foreach (UIAtlasObject atlasObject in Atlases)
        {
            _atlases.Add(atlasObject.category, atlasObject.atlas);
        }

        // The prefab must keep these child names under info.transform, because each lookup chains
        // straight into GetComponentInChildren.
        _iconSprite = SearchForGameObject(info.transform, "CardSprite").GetComponentInChildren<UISprite>();
        _splash = SearchForGameObject(info.transform, "Splash").GetComponentInChildren<UITweenContainer>();
        _defaultIconColor = _iconSprite.color;
        _lockSprite = SearchForGameObject(info.transform, "LockSprite").GetComponentInChildren<UISprite>();
        _priceTextField = SearchForGameObject(info.transform, "Price").GetComponentInChildren<IconTextFieldController>();
        _cooldownProgressBar = SearchForGameObject(info.transform, "CooldownBar").GetComponentInChildren<UIFilledSprite>();
        _unlockedLockSprite = SearchForGameObject(info.transform, "LockUnlocked").GetComponentInChildren<UISprite>();
        _blink = SearchForGameObject(info.transform, "Blink").GetComponentInChildren<UISprite>();
        _border = SearchForGameObject(info.transform, "Border").GetComponentInChildren<UISprite>();
        _evolBlob = SearchForGameObject(info.transform, "EvolBlob").GetComponentInChildren<UISprite>();
        _priceContainer=SearchForGameObject(info.transform, "Price").gameObject;
        // Input hooks are attached only if the card has a UICheckbox. Without one, the card
        // receives no click, press, drag or drop.
        _cardButton = GetComponent<UICheckbox>();
        _eventCollider = GetComponent<BoxCollider>();

        if (null != _cardButton)
        {
            _checkSpriteTween = _cardButton.checkSprite.GetComponent<UITweener>();

            UIEventListener.Get(_cardButton.gameObject).onClick += OnCardClick;
            UIEventListener.Get(_cardButton.gameObject).onPress += OnCardPress;
            UIEventListener.Get(_cardButton.gameObject).onDrag += OnCardDrag;
            UIEventListener.Get(_cardButton.gameObject).onDrop += OnCardDrop;
        }

        // The info button starts hidden; only a pause or the Info state shows it.
        _infoButton = SearchForGameObject(info.transform, "InfoButton").GetComponent<UISprite>();
        _infoButton.enabled = false;
        _infoCollider = _infoButton.GetComponent<BoxCollider>();
        _infoCollider.enabled = false;

        inputController =gameObject.GetComponent<InputController>();
		// Hold duration in seconds, read once from preferences and compared with _pressTimer.
		_holdDelay = GlobalPreferences.Instance.GetValue("holdDelay").ToFloat();
    }

    public override void Update()
    {
        base.Update();
        if (GameManager.Exists)
        {
            // Countdown example: with cooldown 5 and _currentCooldown 1.3, the bar fills to (5 -
            // 1.3) / 5 = 0.74 and the label reads Floor(3.7) = 3. Time accrues only in Play, so
            // the bar stays frozen in any other game state.
            if (_currentState == StateEnum.Cooldown)
            {
                if (GameManager.Instance.currentGameState == GameStates.Play)
                {
                    _currentCooldown += Time.deltaTime;
                }

                _cooldownProgressBar.fillAmount = (cooldown - _currentCooldown) / cooldown;
                _priceTextField.Text = Mathf.Floor(cooldown - _currentCooldown) + "";

                // When the cooldown runs out, the label shows the full cooldown, the card goes to
                // Normal with a splash, and cooldown is set back to originalCooldown.
                if (_currentCooldown >= cooldown)
                {
                    _priceTextField.Text = cooldown.ToString();
                    SetState(StateEnum.Normal);
                    Splash();
                    cooldown = originalCooldown;
                }
            }

            if (GameManager.Instance.currentGameState == GameStates.Play)
            {
                if (_pressed && !_dragging)
                {
                    // Dividing by timeScale counts real seconds. At timeScale 0.5, a frame with
                    // deltaTime 0.01 adds 0.02.
                    _pressTimer += Time.deltaTime/Time.timeScale;

                    // Holding past _holdDelay without dragging raises InfoTablet once. Clearing
                    // _pressed stops the count, but _pressTimer keeps its value, so OnCardDrag can
                    // later send UnInfo.
                    if (_pressTimer >= _holdDelay)
                    {
                        if (onDeckCardSentEvent != null)
                        {
                            onDeckCardSentEvent(this, new DeckCardEventArgs(this, DeckCardEvents.InfoTablet));
                        }
                        _pressed = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The sender argument carries the new GameStates value, which is cast straight out of it.
    /// </summary>
    private void GameStateHasChanged(object state, EventArgs e)
    {
        GameStates gameState = (GameStates)state;

        // Reset returns the card to a fresh round: cooldown counters and the hold timer are
        // cleared, the card goes to Normal if it has a card or Blank if not, and the info button
        // is hidden and unhooked.
        if (gameState == GameStates.Reset)
        {
            _currentCooldown = 0;
            cooldown = originalCooldown;

            _pressTimer = 0;
            _pressed = false;

            if (cardItem != null)
            {
                SetState(StateEnum.Normal);
            }
            else
            {
                SetState(StateEnum.Blank);
            }

            _infoButton.enabled = false;
            _infoCollider.enabled = false;
            UIEventListener.Get(_infoButton.gameObject).onClick -= OnInfoButtonClick;
        }

        if (gameState == GameStates.Pause)
        {
            if (e is GamePlayStateEventArgs)
            {
                GamePlayStateEventArgs EnterPlayEventArgs = (GamePlayStateEventArgs)e;

                // A pause that follows a talk notification dims the usable cards and returns
                // before the info button is shown.
                if (EnterPlayEventArgs.prevState == GamePlayStates.TalkNotification)
                {
                    if (_currentState != StateEnum.Blocked &&
                        _currentState != StateEnum.Locked &&
                        _currentState != StateEnum.Blank &&
                        _currentState != StateEnum.Cooldown)
                    {
                        SetState(StateEnum.Disabled);
                    }

                    return;
                }
            }

            // Any other pause shows the info button on every card that is not Blocked, Locked or
            // Blank, including cards in Cooldown. Each pause adds the click handler once more, and
            // the removals on Continue, on Reset and in SetState each take one off.
            if (currentState != StateEnum.Blocked &&
                currentState != StateEnum.Locked &&
                currentState != StateEnum.Blank)
            {
                _infoButton.enabled = true;
                _infoCollider.enabled = true;
                UIEventListener.Get(_infoButton.gameObject).onClick += OnInfoButtonClick;
            }
        }
        else if (gameState == GameStates.Continue)
        {
            if (currentState != StateEnum.Blocked &&
                currentState != StateEnum.Locked &&
                currentState != StateEnum.Blank)
            {
                _infoButton.enabled = false;
                _infoCollider.enabled = false;
                UIEventListener.Get(_infoButton.gameObject).onClick -= OnInfoButtonClick;
            }
        }
    }

    private void GamePlayStateHasChanged(object state, EventArgs e)
    {
    }

    public void InitWithCardItem(Card cardItem)
    {
        // Taken before SetState, so it keeps the y and z the card had before Normal or Blank moves
        // it.
        _startDragPosition = info.transform.localPosition;
        // A null card keeps the current category, so the Blank branch below can run.
        _cardCategory = cardItem != null ? cardItem.Params.Category : _cardCategory;
        _cardItem = cardItem;

        if (_atlases.ContainsKey(_cardCategory))
        {
            _iconSprite.atlas = _atlases[_cardCategory];
        }

        if (cardItem != null)
        {
            // Sprite names are looked up in lower case.
            _iconSprite.spriteName = cardItem.Params.SpriteKey.ToLower();
            SetState(StateEnum.Normal);
        }
        else
        {
            SetState(StateEnum.Blank);
        }

        // Magic cards swap the label's icon to an hourglass; other categories keep the prefab's
        // icon.
        if (_cardCategory == CardCategories.Magic)
        {
            _priceTextField.icon.spriteName = "hourglass";
        }

        // The border changes only when RaritySetting is present. None and Normal share the plain
        // frame.
        if (null != _border && cardItem != null && cardItem.Params.RaritySetting != null)
        {
            switch (cardItem.Params.Rarity)
            {
                case CardRarity.None:
                    _border.spriteName = "s_card_frame";
                    break;
                case CardRarity.Normal:
                    _border.spriteName = "s_card_frame";
                    break;
                case CardRarity.Rarity:
                    _border.spriteName = "s_card_frame_blue";
                    break;
                case CardRarity.Unique:
                    _border.spriteName = "s_card_frame_purple";
                    break;
            }
        }
		if(null != _evolBlob && cardItem != null)
		{
			string evolColor = "Transparent";
			// Evolution levels 1 to 3 pick a colored blob; for example, level 2 gives
			// icon_evo_yellow_s. Any other level gives icon_evo_Transparent_s.
			switch(cardItem.EvolLevel)
			{
			case 1: evolColor = "green"; 
				break;
			case 2: evolColor = "yellow";
				break;
			case 3: evolColor = "red";
				break;
			}
			_evolBlob.spriteName = "icon_evo_" + evolColor + "_s";
		}

        // Recorded after SetState, so for a card at local (120, 7, -50) entering Normal, this is
        // (120, 0, 0).
        _defaultPosition = info.transform.localPosition;
    }

    /// <summary>
    /// InitWithCardItem runs first. A null controller leaves parentDeckController unchanged, and
    /// every input handler reads its Interactive flag.
    /// </summary>
    public void InitWithCardItemAndController(Card cardItem, SessionDeckUIPanelController controller)
    {
        InitWithCardItem(cardItem);

        if (null != controller)
        {
            parentDeckController = controller;

            if (null != _cardButton && null != parentDeckController.parentDeckController)
            {
                // Rooting the checkbox at the grandparent panel's info transform groups it as a
                // radio set with the other cards' checkboxes under that root.
                _cardButton.radioButtonRoot = parentDeckController.parentDeckController.info.transform;
            }
        }
    }

    public void OnCardDrag(GameObject go, Vector2 delta)
    {
        // All input handlers share this gate: while the panel is not interactive, drags, drops and
        // presses do nothing.
        if (!parentDeckController.Interactive)
        {
            return;
        }

        // Cards in any of these states cannot be dragged.
        if (currentState == StateEnum.Deselected ||
            currentState == StateEnum.Cooldown ||
            currentState == StateEnum.Disabled ||
            currentState == StateEnum.Blocked ||
            currentState == StateEnum.Locked ||
            currentState == StateEnum.Blank ||
            currentState == StateEnum.FreeBlank)
        {
            return;
        }

        // Если выходим за экран - возвращаем карточку на место
        if (UICamera.currentTouch.pos.x <= 10 || UICamera.currentTouch.pos.x >= Screen.width - 10||
            UICamera.currentTouch.pos.y <= 10 || UICamera.currentTouch.pos.y >= Screen.height - 10)
        {
            // The margin is 10 pixels on every side. On a screen 1024 wide, an x of 1014 or more
            // counts as leaving it.
            _outOfScreen = true;

            if (currentState == StateEnum.Selected)
            {
                SetState(StateEnum.Deselected);
            }

            return;
        }

        if (_outOfScreen)
        {
            return;
        }

        // If the hold already opened the info tablet, the first drag after it sends UnInfo and
        // restarts the timer, so UnInfo is sent only once.
        if (_pressTimer >= _holdDelay)
        {
            if (onDeckCardSentEvent != null)
            {
                onDeckCardSentEvent(this, new DeckCardEventArgs(this, DeckCardEvents.UnInfo));
            }
            _pressTimer = 0;
        } 

        // Moves of one pixel or less on both axes are ignored, so small jitter during a hold does
        // not start a drag.
        if (Mathf.Abs(delta.x) > 1 || Mathf.Abs(delta.y) > 1)
        {
            if (onDragDelegate != null)
            {
                onDragDelegate(go, delta);
            }
            
            if (onDragCardDelegate != null)
            {
                onDragCardDelegate(this, EventArgs.Empty);
            }
            
            if (GameManager.Exists)
            {
                // The first real movement selects the card. SetState runs while _dragging is still
                // false, so its drop callback does not fire for this change.
                if (!_dragging)
                {
                    SetState(StateEnum.Selected);
                }
            }

            _dragging = true;
        }
    }

    public void OnCardDrop(GameObject dropGO, GameObject dragGO)
    {
        if (!parentDeckController.Interactive)
        {
            return;
        }

        // Unless the card is already Deselected, calling SetState while _dragging is still true
        // makes it call onDropDelegate with the info object as both arguments before the call
        // below. Subscribers may therefore see two drop calls for one drop.
        SetState(StateEnum.Deselected);

        if (onDropDelegate != null)
        {
            onDropDelegate(dropGO, dragGO);
        }
    }
    
    public void OnCardClick(GameObject go)
    {
        if (!parentDeckController.Interactive)
        {
            // Clears the checkbox so a click on an inactive panel does not leave the card checked.
            if (_cardButton.isChecked)
            {
                _cardButton.isChecked = false;
            }
            return;
        }

        if (currentState == StateEnum.Cooldown ||
            currentState == StateEnum.Disabled ||
            currentState == StateEnum.Blocked ||
            currentState == StateEnum.Locked ||
            currentState == StateEnum.Blank || 
            currentState == StateEnum.FreeBlank)
        {
            return;
        }

        // A click ends any hold, so the info tablet is not raised afterwards.
        _pressed = false;
        _pressTimer = 0;

        if (GameManager.Exists)
        {
            if (null != _cardButton &&
                _currentState != StateEnum.Blocked &&
                _currentState != StateEnum.Locked &&
                 _currentState != StateEnum.Blank && 
                 _currentState != StateEnum.Cooldown)
            {
                // A click toggles selection; a second click deselects the card and sets the play
                // state to None. The sound plays on every click that passes the state check above
                // while GameManager exists.
                if (currentState == StateEnum.Selected)
                {
                    SetState(StateEnum.Deselected);
                    GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty);
                }
                else
                {
                    SetState(StateEnum.Selected);
                }
            }

            AudioManager.Instance.PlayGUISound("Click_Arrow");
        }
    }

    public void OnCardPress(GameObject go, bool isPressed)
    {
        if (!parentDeckController.Interactive)
        {
            return;
        }

        if (isPressed)
        {
            // A new press clears the off-screen flag and restarts the hold timer that Update
            // advances.
            _outOfScreen = false;
            _pressed = true;
            _pressTimer = 0;
        }
        else
        {
            _pressed = false;
        }
    }

    /// <summary>
    /// Обработчик события eventType["DeckCardSent"].
    /// </summary>
    public void DeckCardSentEventHandler(System.Object sender, DeckCardEventArgs evtArgs)
    {
        // Events from another card return this one to Normal, unless it is being dragged or sits
        // in a state that blocks use. Events whose sender holds a card with the same Key are
        // ignored.
        SessionDeckCardUIButton deckCard = sender as SessionDeckCardUIButton;

        if (null != deckCard && deckCard.cardItem.Key != cardItem.Key)
        {
            if (!_dragging &&
                currentState != StateEnum.Disabled &&
                currentState != StateEnum.Locked &&
                currentState != StateEnum.Blocked &&
                currentState != StateEnum.Cooldown &&
                currentState != StateEnum.Blank)
            {
                SetState(StateEnum.Normal);
            }
        }
    }

    public void Splash()
    {
        // Plays the splash tween. It is called when a cooldown ends and when a card goes from
        // Blocked to Normal.
        if (null != _splash)
        {
            _splash.Play(false);
        }
    }

    public void SetState(StateEnum newState)
    {
        // Re-entering the current state does nothing, so events fire only on real changes and the
        // upward move in Selected cannot stack.
        if (_currentState == newState)
        {
            return;
        }

        // Если отпустили карточу не когда дропаем - обрабатываем _dropDelegate, 
        // что бы карточку вернуть обратно
        if (_dragging && newState != StateEnum.Selected)
        {
            if (_dragging && onDropDelegate != null)
            {
                onDropDelegate(info.gameObject, info.gameObject);
            }
        }

        // Выключаем инфо, если не пауза
        if (GameManager.Exists)
        {
            // The info button survives a state change only while the game is paused.
            if (null != _infoButton &&
                _infoButton.enabled && 
                GameManager.Instance.currentGameState != GameStates.Pause)
            {
                _infoButton.enabled = false;
                _infoCollider.enabled = false;
                UIEventListener.Get(_infoButton.gameObject).onClick -= OnInfoButtonClick;
            }
        }

        // Kept so that Normal can splash only when the card comes from Blocked.
        StateEnum previousState = _currentState;
        _currentState = newState;

        switch (newState)
        {
            // Пустая карточка
            case StateEnum.Blank:
            // Blank turns off the checkbox and collider and destroys the price container outright.
            // FreeBlank and Locked only deactivate it, behind a null check.
            _cardButton.enabled = false;
            _checkSpriteTween.enabled = false;
            _cardButton.isChecked = false;
            _iconSprite.spriteName = "Transparent";
            ShowCooldown(false);
            _iconSprite.enabled = false;
            _eventCollider.enabled = false;
            _lockSprite.enabled = false;
            _unlockedLockSprite.enabled = false;
            _blink.enabled = false;

            Destroy(_priceContainer);

            break;

            // Пустая карточка, которую можно ставить за плату
            case StateEnum.FreeBlank:
                _cardButton.enabled = false;
                _checkSpriteTween.enabled = false;
                _cardButton.isChecked = false;
                _iconSprite.spriteName = "Transparent";
            ShowCooldown(false);
                // FreeBlank keeps its collider on, so the card still receives input, but drag and
                // click return early for this state.
                _eventCollider.enabled = true;
                _lockSprite.enabled = false;
            _priceTextField.Show(false);
                _unlockedLockSprite.enabled = false;
                _blink.enabled = false;

                if (null != _priceContainer)
                {
                    _priceContainer.SetActiveRecursively(false);
                }

                break;

            // Обычное состояние
            case StateEnum.Normal:
                // Normal is the usable resting state: unchecked, back at y and z 0, undimmed, with
                // the hold and drag flags cleared.
                if (_cardButton.isChecked)
                {
                    _cardButton.isChecked = false;
                }

                Vector3 newPosition = info.transform.localPosition; 
                newPosition.y = 0;
                newPosition.z = 0;
                info.transform.localPosition = newPosition;
            
                _dragging = false;
                _iconSprite.color = _defaultIconColor;
                _priceTextField.label.color = GetColorByUpkeepLevel();
                _priceTextField.Show(true);
                _iconSprite.enabled = true;
                _eventCollider.enabled = true;
                _unlockedLockSprite.enabled = false;
                _lockSprite.enabled = false;
                _blink.enabled = true;
                ShowCooldown(false);

                _pressed = false;
                _pressTimer = 0;

                DarkIconSprite(false);

                if (previousState == StateEnum.Blocked)
                {
                    Splash();
                }
                
                break;

            // Зажатое состояние
            case StateEnum.Pressed:
                // Pressed only raises the Press event and changes no visuals.
                if (onDeckCardSentEvent != null)
                {
                    onDeckCardSentEvent(this, new DeckCardEventArgs(this, DeckCardEvents.Press));
                }
                break;

            // Состояние наведения мыши
            case StateEnum.Hover:
                _iconSprite.enabled = true;
                _unlockedLockSprite.enabled = false;
                break;

            // Выбранное состояние
            case StateEnum.Selected:
                _cardButton.enabled = false;
                _cardButton.isChecked = true;
                _iconSprite.color = _defaultIconColor;
                _priceTextField.label.color = GetColorByUpkeepLevel();
                _blink.enabled = true;
                _iconSprite.enabled = true;

                if (onDeckCardSentEvent != null)
                {
                    onDeckCardSentEvent(this, new DeckCardEventArgs(this, DeckCardEvents.Select));
                }
                // Поднимаем карточку вверх
                Vector3 raisedPosition = info.transform.localPosition;
                // The card is raised by 7 units and moved to z -50. Deselected, Normal and
                // Disabled set y and z back to 0, so a card selected at y 0 sits at y 7 until
                // then.
                raisedPosition.y += 7;
                raisedPosition.z = -50;
                info.transform.localPosition = raisedPosition;
                _unlockedLockSprite.enabled = false;

                break;

            // Снятое состояние
            case StateEnum.Deselected:

                Vector3 defaultPosition = info.transform.localPosition;
                defaultPosition.y = 0;
                defaultPosition.z = 0;
                info.transform.localPosition = defaultPosition;

                _dragging = false;
                _pressed = false;
                _pressTimer = 0;
                _cardButton.isChecked = false;
                _iconSprite.color = _defaultIconColor;
                _priceTextField.label.color = GetColorByUpkeepLevel();
                _eventCollider.enabled = true;
                _iconSprite.enabled = true;
                _lockSprite.enabled = false;
                _unlockedLockSprite.enabled = false;

                // Deselect is raised after the reset, so listeners see the card already back in
                // place.
                if (onDeckCardSentEvent != null)
                {
                    onDeckCardSentEvent(this, new DeckCardEventArgs(this, DeckCardEvents.Deselect));
                }

                break;

            // Состояние, когда нельзя использовать карту
            case StateEnum.Blocked:
                _cardButton.enabled = false;
                _checkSpriteTween.enabled = false;
                _cardButton.isChecked = false;
                _iconSprite.color = _defaultIconColor;
                _priceTextField.label.color = GetColorByUpkeepLevel();
                _iconSprite.enabled = true;
                _lockSprite.enabled = false;
                _eventCollider.enabled = false;
                _unlockedLockSprite.enabled = false;
                _blink.enabled = false;

                _lockSprite.enabled = true;
                ShowCooldown(false);

                DarkIconSprite(true);
                // If a cooldown is set, the counter is filled and the label shows the full value,
                // for example 5, while the card is blocked.
                if (cooldown > 0)
                {
                    _currentCooldown = cooldown;
                    _priceTextField.Text = cooldown.ToString();
                }

                break;

            // Состояние, когда нельзя использовать карту
            case StateEnum.Locked:
                _cardButton.isChecked = false;
                _checkSpriteTween.enabled = false;
                _cardButton.enabled = false;
                _iconSprite.enabled = false;
                _eventCollider.enabled = false;
                _lockSprite.enabled = true;
				_priceTextField.Show(false);
                _unlockedLockSprite.enabled = false;
                _blink.enabled = false;

                ShowCooldown(false);

                if (null != _priceContainer)
                {
                    _priceContainer.SetActiveRecursively(false);
                }

                break;

            // Disabled moves the card back to y and z 0 only if it was checked, which is the
            // raised Selected position.
            case StateEnum.Disabled:
                _dragging = false;

                if (_cardButton.isChecked)
                {
                    Vector3 defaultInfoPosition = info.transform.localPosition;
                    defaultInfoPosition.y = 0;
                    defaultInfoPosition.z = 0;
                    info.transform.localPosition = defaultInfoPosition;
                }

                _cardButton.isChecked = false;
                _iconSprite.enabled = true;
                _lockSprite.enabled = false;
                _eventCollider.enabled = false;
                _unlockedLockSprite.enabled = false;
                _blink.enabled = false;

                DarkIconSprite(true);

                break;

            // Состояние кулдауна
            case StateEnum.Cooldown:
                // Each entry restarts the count from 0. Update then fills the bar and returns the
                // card to Normal once cooldown seconds have passed in Play.
                _currentCooldown = 0;
                ShowCooldown(true);
                _iconSprite.enabled = true;
                _lockSprite.enabled = false;
                _eventCollider.enabled = false;
                _unlockedLockSprite.enabled = false;
                _blink.enabled = false;

                DarkIconSprite(true);
                break;

            // Состояние, когда видна инф. кнопка, в состоянии паузы
            case StateEnum.Info:
                // Subscribes the info click handler; the removals in Reset, Continue and SetState
                // undo it.
                _infoButton.enabled = true;
                _infoCollider.enabled = true;
                _unlockedLockSprite.enabled = false;
                UIEventListener.Get(_infoButton.gameObject).onClick += OnInfoButtonClick;
                break;
        }
    }

    private void DarkIconSprite(bool dark)
    {
        // Dark halves the RGB of the icon and the price label; for example, a yellow label (1,
        // 0.92, 0.016) becomes (0.5, 0.46, 0.008). It also paints the price icon, evolution blob
        // and border half grey. Not dark restores the icon's default color and sets those three to
        // white, but leaves the label color unchanged.
        Color col = _iconSprite.color;
		Color cardBgColor = Color.white;
        Color priceColor = _priceTextField.label.color;
        
        if (dark)
        {
            col.r = col.r * 0.5f;
            col.g = col.g * 0.5f;
            col.b = col.b * 0.5f;

            priceColor.r = priceColor.r * 0.5f;
            priceColor.g = priceColor.g * 0.5f;
            priceColor.b = priceColor.b * 0.5f;
			
			cardBgColor.r = cardBgColor.r * 0.5f;
			cardBgColor.g = cardBgColor.g * 0.5f;
			cardBgColor.b = cardBgColor.b * 0.5f;
        }
        else
        {
            col = _defaultIconColor;
        }

        _iconSprite.color = col;
		_priceTextField.icon.color = cardBgColor;
        _priceTextField.label.color = priceColor;
		_evolBlob.color = cardBgColor;
		_border.color = cardBgColor;
    }

    private void ShowCooldown(bool show)
    {
        // Only toggles the bar's visibility; Update sets its fill.
        _cooldownProgressBar.enabled = show;
    }

    /// <summary>
    /// Обработчик события OnClick на инфо-кнопку.
    /// </summary>
    private void OnInfoButtonClick(GameObject go)
    {
        // Raises Info each time the info button is clicked while the handler is attached.
        if (onDeckCardSentEvent != null)
        {
            onDeckCardSentEvent(this, new DeckCardEventArgs(this, DeckCardEvents.Info));
        }
    }

    /// <summary>
    /// Returns the tier color and, as a side effect, sets price from _defaultPrice. Tier 1 runs
    /// from upkeep1Count up to just below upkeep2Count, tier 2 starts at upkeep2Count, and anything
    /// lower is the base tier. Colors are halved in Disabled, with alpha kept at 1.
    /// </summary>
    private Color GetColorByUpkeepLevel()
    {
        Color col = Color.white;
        
        if (_upkeepLevel >= GlobalPreferences.Instance.GetValue("upkeep1Count").ToInt() && 
            _upkeepLevel < GlobalPreferences.Instance.GetValue("upkeep2Count").ToInt())
        {
            float upkeep1Percent = GlobalPreferences.Instance.GetValue("upkeep1Percent").ToFloat();
            // Example: a _defaultPrice of 15 with an upkeep1Percent of 25 gives 15 + 15 * 25 *
            // 0.01 = 18.75, rounded up to 19.
            price = Mathf.CeilToInt(_defaultPrice + (_defaultPrice * upkeep1Percent * 0.01f));
            Color col3 = Color.yellow;
            col3 *= currentState == StateEnum.Disabled ? 0.5f : 1;
            col3.a = 1;
            col = col3;
        }
        else if (_upkeepLevel >= GlobalPreferences.Instance.GetValue("upkeep2Count").ToInt())
        {
            float upkeep2Percent = GlobalPreferences.Instance.GetValue("upkeep2Percent").ToFloat();
            price = Mathf.CeilToInt(_defaultPrice + (_defaultPrice * upkeep2Percent * 0.01f));
            Color col3 = new Color(1, 0.46f, 0);
            col3 *= currentState == StateEnum.Disabled ? 0.5f : 1;
            col3.a = 1;
            col = col3;
        }
        else
        {
            // The base tier rounds the default price up, so 12.2 becomes 13.
            price = Mathf.CeilToInt(_defaultPrice);
            Color col3 = Color.white;
            col3 *= currentState == StateEnum.Disabled ? 0.5f : 1;
            col3.a = 1;
            col = col3;
        }

        return col;
    }

    private void showPriceIncreseHint(bool isUp)
    {
        // Each tier change creates a new hint as a child of this card, placed 33 units above it at
        // z -25.
        GameObject prefs = Object.Instantiate(PriceIncresePref) as GameObject;
        PriceIncreseController controler=prefs.GetComponent<PriceIncreseController>();

        prefs.transform.parent = gameObject.transform;
        prefs.transform.localScale = new Vector3(1, 1 ,1);
        prefs.transform.localPosition = new Vector3(0, 33, -25);

        if(isUp)
        {
            controler.PriceLabel.text = Localization.instance.Get("#PRICE_INCRESE_TOOLTIP");          
        }
        else
        {
            controler.PriceLabel.text = Localization.instance.Get("#PRICE_DECRESE_TOOLTIP");           
        }
    }

    public CardCategories cardCategory
    {
        get { return _cardCategory; }
    }

    public Vector3 defaultPosition
    {
        get { return _defaultPosition; }
    }

    public UISprite iconSprite
    {
        get { return _iconSprite; }
        set { _iconSprite = value; }
    }

    public float price 
    {
        get { return _price; }
        set 
        { 
            // While price is 0, every set overwrites _defaultPrice, the base for upkeep
            // surcharges. Once price is non-zero, later sets, including those from
            // GetColorByUpkeepLevel, leave it unchanged.
            if (_price == 0)
            {
                _defaultPrice = value;
            }
            
            _price = value;
            // price and cooldown write to the same label: price rounds up, cooldown rounds down,
            // and zero or less shows nothing. The label shows whichever was set last.
            _priceTextField.label.text = _price > 0 ? Mathf.CeilToInt(_price).ToString() : string.Empty;
        }
    }

    public float cooldown
    {
        get { return _cooldown; }
        set 
        { 
            _cooldown = value;
            _priceTextField.label.text = _cooldown > 0 ? Mathf.FloorToInt(_cooldown).ToString() : string.Empty; 
        }
    }

    /// <summary>
    /// The value cooldown is restored to when a cooldown ends and on Reset.
    /// </summary>
    public float originalCooldown
    {
        get { return _cooldownCopy; }
        set { _cooldownCopy = value; }
    }

    /// <summary>
    /// Null for a Blank slot.
    /// </summary>
    public Card cardItem
    {
        get { return _cardItem; }
    }
}
