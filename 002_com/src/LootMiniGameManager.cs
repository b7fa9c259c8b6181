/*
 * Runs the loot panel, where the player either takes all of a booster's cards at once or plays a
 * shuffle-and-pick game for a chest's cards. The panel's activation events set up the labels and
 * build a card grid. The main button starts the mix: the cards tween to a pile, the slots are
 * shuffled and the cards tween back. Clicking a patch asks the server for that card and shows it,
 * and extra picks can be bought with silver at a doubling price. Finishing completes the loot,
 * clears its profile slot and moves to the reward panel, the menu or the previous panel. All of
 * this shares parallel per-slot lists indexed by card position, plus _currentState, which is
 * resynced from the loot's own State.
 */
using System;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;

/// <summary>
/// Unity component whose work is driven by the four lifecycle events of pan and by button, patch
/// and info-card events, rather than by per-frame updates.
/// </summary>
public class LootMiniGameManager : MonoBehaviour {
	public GameObject SmallInfoCardItemPrefab;
	public GameObject SecretCardPatchPrefab;
	public GameObject FxUsingCard;
	public TitleController _titlePanel;

	/// <summary>
	/// The end points for the card effects that LootTakeAll_Done tweens by category: gold, exp and
	/// silver cards go to their own targets, and every other category goes to a point built from
	/// limitCardTarget.
	/// </summary>
	public Transform goldCardTarget;
	public Transform expaCardTarget;
	public Transform silverCardTarget;
	public Transform limitCardTarget;

	public UIButtonWithImageController _button;

	public UIPanelController pan;
	private UIPanel cardsFolderPanel;
	private UIGrid cardsFolder;
	public GameObject animationGlow;
    private UITweenContainer _cardsAnimation;
    public UILabel _descrLabel;
    public UILabel _titleLabel;
    public UISprite _buttonIcon;
    private UILabel _buttonLabel;
    public UISprite chest;
    public UISprite preorderSprite;
    public InfoCardController infoCardController;
    
    
    public SessionRewardPanelController rewardPanel;
    public UILabel silverLabel;
    public UILabel expaLabel;
    public UILabel winlabel;
    public UISprite tintSprite;
    public Transform levelRewardPanel;
    public Transform bonusRewardPanel;
    public Transform playerSilverRewardPanel;
    
    public ParticleSystem fxCardMix;
    public TweenAlpha tweenAlphaButton;
    public GameObject CardsFolderPrefab;
    public GameObject PlaceHolderPrefab;
    public SessionReward SessionReward { get; set; }

	/// <summary>
	/// Passed to the mix tween container's Play. It is flipped after each mix start, so the next
	/// Play call receives the other value.
	/// </summary>
	private bool dir;

	/// <summary>
	/// Pick state per slot, in grid order: 0 closed, 1 may be opened by a click, 2 clicked while
	/// closed and waiting for a silver purchase, -1 already opened. Entries are appended in
	/// ShowAndStartGame and cleared on each activation.
	/// </summary>
	private System.Collections.Generic.List<int> allowToOpen;
    /// <summary>
    /// _gridList, _patchList, _placeholderList and allowToOpen are filled in the same loop. Index i
    /// in each therefore refers to the same slot, which is also the patch's count and the card's
    /// position in _lootCards.
    /// </summary>
    private System.Collections.Generic.List<MediumCardController> _gridList;
    private System.Collections.Generic.List<SecretCardPatchPrefabController> _patchList;
    private System.Collections.Generic.List<Transform> _placeholderList;
    private System.Collections.Generic.List<Card> _lootCards;
    /// <summary>
    /// The panel's copy of the loot progress. The code compares it with relational operators, so it
    /// depends on the declared order of the LootStates members. It is reassigned from
    /// _currentLoot.State after mixes and picks.
    /// </summary>
    private LootStates _currentState;
    /// <summary>
    /// Counts the cards opened during this showing. Once it reaches _lootCards.Count,
    /// SecretPatchClicked stops showing prices.
    /// </summary>
    private int _openedCardsCount;
    private Loot _currentLoot;
    /// <summary>
    /// These flags choose which profile slot LootIsNull and ClearLoot use and are passed to every
    /// ProfileManager loot call. Activation sets _daily to false and sets _preorder only when the
    /// regular Loot slot is empty.
    /// </summary>
    private bool _daily;
    private bool _preorder;
    /// <summary>
    /// Silver cost of the next extra pick. It is read per loot kind on activation, set to 0 for
    /// boosters, and doubled after each purchase and on reaching Bought2.
    /// </summary>
    private int _chancePrice;
    /// <summary>
    /// Position and scale of the last clicked patch. They are captured before the take request so
    /// that LootTakeCard_Done can show the info card from that spot.
    /// </summary>
    private Vector3 _openedTargetPos;
    private Vector3 _openedTargetLocalScale;

    #region MonoBehaviour

        /// <summary>
        /// Builds the card folder from its prefab under this object and wires pan's lifecycle
        /// events and the main button once for the component's lifetime. It also stops the mix
        /// particles if they are already playing.
        /// </summary>
        private void Awake() {
            cardsFolderPanel =
                (Instantiate(CardsFolderPrefab) as GameObject).GetComponentInChildren<UIPanel>();
            cardsFolder = cardsFolderPanel.gameObject.GetComponentInChildren<UIGrid>();
            // Reparenting keeps the world scale, so the local scale is reset to one right after.
            cardsFolderPanel.transform.parent = gameObject.transform;
            cardsFolderPanel.transform.localScale = new Vector3(1, 1, 1);
            cardsFolderPanel.transform.localPosition = new Vector3(0, -220, -2);

            pan.EventActivated += HandlePanEventActivated;
            pan.EventStartActivating += HandlePanEventStartActivating;
            pan.EventStartDeactivating += HandlePanEventDeactivating;
            pan.EventDeactivated += HandlePanEventDeactivated;


            winlabel.enabled = false;
            _buttonLabel = _button.gameObject.GetComponentInChildren<UILabel>();
            _gridList = new System.Collections.Generic.List<MediumCardController>();
            _patchList = new System.Collections.Generic.List<SecretCardPatchPrefabController>();
            _placeholderList = new System.Collections.Generic.List<Transform>();
            allowToOpen = new System.Collections.Generic.List<int>();
            // The tween container must sit on the same grid object. Its vector3Tweens list needs
            // at least one entry per loot card, because ShowAndStartGame indexes it by slot.
            _cardsAnimation = cardsFolder.gameObject.GetComponent<UITweenContainer>();
            _button.Click += ButtonClicked;
            if (fxCardMix != null && fxCardMix.isPlaying) {
                fxCardMix.Stop();
            }

        }

        /// <summary>
        /// Keeps the player-silver label in step with the profile. It does nothing while the object
        /// is inactive, and only change sets that contain Silver reach the label lookup.
        /// </summary>
        private void Profile_PropertiesChanged(object sender, com.fenbenix.objectmodel.PropertiesChangedEventArgs e)
        {
            if (gameObject.active == false)
                return;
            if (e.Contains("Silver"))
            {
                if(playerSilverRewardPanel!=null)
                {
                    playerSilverRewardPanel.FindChild("silver_Label").GetComponent<UILabel>().text =
                    ProfileManager.Instance.Profile.Silver.ToString();
                }
                
            }
        }

    #endregion

    #region ICommonPanel

        /// <summary>
        /// Runs before the panel shows. It takes the regular loot, or the preorder loot when that
        /// is null, then sets chest art, button and titles by loot kind and type, and fills the
        /// session reward block when SessionReward is assigned.
        /// </summary>
        public void HandlePanEventStartActivating(object sender, EventArgs e) {
            dir = false;
            _descrLabel.text = string.Empty;

            // Removing each handler before adding it keeps exactly one subscription, even though
            // this runs on every activation.
            infoCardController.EventCollect -= CollectCard;
            infoCardController.EventCollect += CollectCard;
            infoCardController.EventTraidResult -= TraidResult;
            infoCardController.EventTraidResult += TraidResult;

            _currentLoot = ProfileManager.Instance.Profile.Loot;
            _daily = false;
            _preorder = false;
            // The lines below dereference _currentLoot, so activation expects at least one of Loot
            // or Preorder to be set.
            if (_currentLoot == null)
            {
                _currentLoot = ProfileManager.Instance.Profile.Preorder;
                _preorder = true;
            }

            if (_preorder)
            {
                preorderSprite.enabled = true;
                chest.transform.parent.gameObject.SetActiveRecursively(false);
            }
            else
            {
                preorderSprite.enabled = false;
                chest.transform.parent.gameObject.SetActiveRecursively(true);
            }

            if (_titlePanel != null)
            {
                _titlePanel.SetTitleString(Localization.instance.Get(_currentLoot.Description));
            }
            
            _currentState = LootStates.BeforeMix;
            // Snapshot of the loot's cards in dictionary value order. This order defines every
            // slot index used from here on, while _currentLoot.Cards stays the live collection.
            _lootCards = _currentLoot.Cards.Values.ToList();
            //player silver in label
            (playerSilverRewardPanel).gameObject.SetActiveRecursively(SessionReward!=null);
            levelRewardPanel.gameObject.SetActiveRecursively(SessionReward!=null);
            bonusRewardPanel.gameObject.SetActiveRecursively(SessionReward!=null);

            // The preference key is the prefix plus the kind's name, so a Medium loot reads
            // oneMoreBtnPriceMedium. A missing key gives "0", which makes extra picks free.
            _chancePrice = GlobalPreferences.Instance.GetValue("oneMoreBtnPrice" + _currentLoot.Kind, "0").ToInt();
            if (_currentLoot.Type == LootTypes.Booster) {
                _buttonIcon.spriteName = "ico_continue";
                _buttonLabel.text = Localization.instance.Get("#TAKE_ALL");
                _titleLabel.text = Localization.instance.Get("#TREASURE");
            } else {
                _buttonIcon.spriteName = "ico_mix";
                _buttonLabel.text = Localization.instance.Get("#SHUFFLE");
                _titleLabel.text = Localization.instance.Get("#TRY_YOUR_LUCK");
                
            }
            _buttonIcon.MakePixelPerfect();
            // Each listed kind picks its chest sprite. Any other kind leaves the sprite as it was.
            switch (_currentLoot.Kind) {
                case LootKinds.Light:
                    chest.spriteName = "chest_01";
                    break;
                case LootKinds.Medium:
                    chest.spriteName = "chest_02";
                    break;
                case LootKinds.Large:
                    chest.spriteName = "chest_03";
                    break;
                case LootKinds.XLarge:
                    chest.spriteName = "chest_04";
                    break;
                case LootKinds.XXLarge:
                    chest.spriteName = "chest_05";
                    break;
            }

            if (SessionReward != null)
            {
                // Only z changes, to -2, while x and y are kept.
                tintSprite.transform.localPosition =
                    new Vector3(tintSprite.transform.localPosition.x,
                                tintSprite.transform.localPosition.y, -2);

                winlabel.enabled = true;
                winlabel.text = Localization.instance.Get("#VICTORY");
                AudioManager.Instance.PlayEvent(new GameEntitySFXSL("sfx_win", false), null);

                //========setting up session reward data
                silverLabel.text = SessionReward.BaseSilver.ToString();
                expaLabel.text = SessionReward.BaseExp.ToString();

                bonusRewardPanel.FindChild("silver_Label").GetComponent<UILabel>().text = SessionReward.BonusSilver.ToString();
                bonusRewardPanel.FindChild("exp_Label").GetComponent<UILabel>().text = SessionReward.BonusExp.ToString();

                var playerSLabel = playerSilverRewardPanel.FindChild("silver_Label").GetComponent<UILabel>();
                var playerSBG = playerSilverRewardPanel.FindChild("bg").GetComponent<UISlicedSprite>();

                playerSilverRewardPanel.FindChild("silver_Label").GetComponent<LabelGainingValue>().firstInit = true;
                playerSLabel.text = ProfileManager.Instance.Profile.Silver.ToString();

                // The background width follows the label's rendered width plus 60. For example, a
                // label scale of 20 and relativeSize.x of 3 give a width of 120.
                playerSBG.transform.localScale = 
                    new Vector3(60+playerSLabel.transform.localScale.x*playerSLabel.relativeSize.x, playerSBG.transform.localScale.y, playerSBG.transform.localScale.z);
            }
            else
            {
                // Without a session reward, the description label shows the loot's description.
                _descrLabel.text = Localization.instance.Get(_currentLoot.Description);
            }
        }

        /// <summary>
        /// Runs once the panel is shown. It subscribes to profile changes and empties the per-slot
        /// lists before ShowAndStartGame appends to them; otherwise indexes from the previous
        /// showing would stay ahead of the new slots.
        /// </summary>
        private void HandlePanEventActivated(object sender, EventArgs e) {
            ProfileManager.Instance.Profile.PropertiesChanged += Profile_PropertiesChanged;
            ProfileManager.Instance.Profile.CurrentCollection.PropertiesChanged += CurrentCollection_PropertiesChanged;
            _openedCardsCount = 0;
            _gridList.Clear();
            _patchList.Clear();
            _placeholderList.Clear();
            allowToOpen.Clear();
            GUIUtils.LockUICamera(false);
            ShowAndStartGame();
            AudioManager.Instance.PlayGUISound("Booster");
        }

        private void HandlePanEventDeactivating(object sender, EventArgs e) {
            AudioManager.Instance.PlayGUISound("Booster");
        }

        /// <summary>
        /// Undoes activation. It drops the profile subscriptions, disables the patches, releases
        /// the card snapshot and replaces the whole card folder with a fresh instance, so the next
        /// activation builds into an empty grid with untouched tweens.
        /// </summary>
        private void HandlePanEventDeactivated(object sender, EventArgs e) {
            ProfileManager.Instance.Profile.PropertiesChanged -= Profile_PropertiesChanged;
            ProfileManager.Instance.Profile.CurrentCollection.PropertiesChanged -= CurrentCollection_PropertiesChanged;
            ShowPatch(false);
            _lootCards = null;
            // The card objects are destroyed first, then the grid's parent panel object, which
            // takes the patches and the tween container with it.
            foreach (var item in cardsFolder.GetComponentsInChildren<MediumCardController>()) {
                Destroy(item.gameObject);
            }
            Destroy(cardsFolder.transform.parent.gameObject);
            cardsFolderPanel =
    (Instantiate(CardsFolderPrefab) as GameObject).GetComponentInChildren<UIPanel>();
            cardsFolder = cardsFolderPanel.gameObject.GetComponentInChildren<UIGrid>();
            cardsFolderPanel.transform.parent = gameObject.transform;
            cardsFolderPanel.transform.localScale = new Vector3(1, 1, 1);
            cardsFolderPanel.transform.localPosition = new Vector3(0, -210, -2);
            _cardsAnimation = cardsFolder.gameObject.GetComponent<UITweenContainer>();

            infoCardController.EventCollect -= CollectCard;
            infoCardController.EventTraidResult -= TraidResult;
            // Removing and re-adding the StartActivating handler leaves one subscription. The
            // collect and trade handlers stay off until the next StartActivating adds them.
            pan.EventStartActivating -= HandlePanEventStartActivating;
            pan.EventStartActivating += HandlePanEventStartActivating;
        }

    #endregion

    #region Grid

        #region Actions

            /// <summary>
            /// Lays out one card per loot card, each with a patch child and a placeholder, and
            /// points tween i at card i. Boosters then skip the game and go straight to Opened.
            /// Finally it stores the early state and pushes the price to every patch.
            /// </summary>
            public void ShowAndStartGame() {
                // Clears any cards still in the folder before the new ones are added.
                foreach (var item in cardsFolder.GetComponentsInChildren<MediumCardController>()) {
                    Destroy(item.gameObject);
                }

                for (int i = 0; i < _lootCards.Count; i++) {
                    // Each card is shown without its buy button and with click checking off, and
                    // its info click opens the info card.
                    MediumCardController gridPrefabController = (Instantiate(SmallInfoCardItemPrefab) as GameObject).GetComponentInChildren<MediumCardController>();
                    gridPrefabController.transform.parent = cardsFolder.transform;
                    gridPrefabController.transform.localScale = new Vector3(1, 1, 1);
                    gridPrefabController.transform.localPosition = new Vector3(0, 0, 0);
                    gridPrefabController.checkOnClick = false;
                    gridPrefabController.buyButton.gameObject.SetActiveRecursively(false);
                    gridPrefabController.Card = _lootCards[i];
                    if (_currentLoot.Type == LootTypes.Booster) {
                        gridPrefabController.infoButton.isVisible = true;
                    }
                    gridPrefabController.InfoClick += HandleControllerInfoClick;
                    _gridList.Add(gridPrefabController);
                }
                cardsFolder.Reposition();
                cardsFolder.repositionNow = true;
                // Centres the grid on its parent. With a cellWidth of 150 and 5 cards, x =
                // floor(-375 + 75) = -300.
                cardsFolder.gameObject.transform.localPosition = new Vector3((int)Math.Floor(-cardsFolder.cellWidth * _gridList.Count / 2f + cardsFolder.cellWidth / 2f), cardsFolder.transform.localPosition.y, cardsFolder.transform.localPosition.z);

                for (int i = 0; i < _gridList.Count; i++) {
                    _cardsAnimation.vector3Tweens[i].target = _gridList[i].gameObject;
                    // Every card tweens to the same point, the middle cell. With 5 cards of width
                    // 150 that is grid x 300, which is parent x 0 once the grid offset of -300 is
                    // added, so the mix gathers the cards into one pile.
                    _cardsAnimation.vector3Tweens[i].to = new Vector3((_gridList.Count - 1) * cardsFolder.cellWidth / 2, 0, 0);
                    // The start point is the card's laid-out slot. The shuffle in AnimationStops
                    // later swaps these start points between tweens.
                    _cardsAnimation.vector3Tweens[i].from = _gridList[i].gameObject.transform.localPosition;

                    //deal additional patch with card 
                    SecretCardPatchPrefabController patchPrefabController =
                        (Instantiate(SecretCardPatchPrefab) as GameObject).GetComponent<SecretCardPatchPrefabController>();

                    // Loot-game patches start disabled, and AnimationStops enables them after the
                    // first mix pass. Other loot types get enabled patches at once.
                    if (_currentLoot.Type == LootTypes.LootGame) {
                        patchPrefabController.Enabled = false;
                    } else {
                        patchPrefabController.Enabled = true;
                    }
                    patchPrefabController.IsBlocked = false;

                    patchPrefabController.transform.parent = _gridList[i].gameObject.transform;
                    patchPrefabController.transform.localScale = new Vector3(1, 1, 1);
                    // z of -10 puts the patch in front of its card.
                    patchPrefabController.transform.localPosition = new Vector3(0, 0, -10);
                    // The slot index. SecretPatchClicked uses it to find the card, the grid object
                    // and the allowToOpen entry.
                    patchPrefabController.count = i;
                    patchPrefabController.AllowRollOverSprite = true;
                    patchPrefabController.Click += SecretPatchClicked;
                    _patchList.Add(patchPrefabController);

                    Transform placeHolder = (Instantiate(PlaceHolderPrefab) as GameObject).GetComponent<Transform>();
                    // The placeholder lives beside the grid, so its position is the grid offset
                    // plus the card's local position. In the 5-card example, slot 0 lands at -300
                    // + 0 = -300.
                    placeHolder.transform.parent = cardsFolder.gameObject.transform.parent.transform;
                    placeHolder.transform.localScale = new Vector3(1, 1, 1);
                    placeHolder.transform.localPosition = cardsFolder.transform.localPosition + _gridList[i].gameObject.transform.localPosition;
                    // The placeholder outline stays hidden until the first card is picked.
                    placeHolder.GetComponentInChildren<UISlicedSprite>().enabled = false;
                    _placeholderList.Add(placeHolder);

                    // Every slot starts closed until a mix finishes.
                    allowToOpen.Add(0);
                }

                // Boosters have nothing to pick. Their price is 0, the patch card graphics are
                // hidden, info buttons are shown and the state jumps to Opened.
                if (_currentLoot.Type == LootTypes.Booster) {
                    _chancePrice = 0;
                    for (int i = 0; i < _gridList.Count; i++) {
                        _patchList[i].card.enabled = false;
                        _gridList[i].infoButton.isVisible = true;
                    }
                    _currentState = LootStates.Opened;
                    _buttonIcon.spriteName = "ico_continue";
                    _buttonIcon.MakePixelPerfect();
                    _buttonLabel.text = Localization.instance.Get("#TAKE_ALL");

                    // Taking all cards must fit the card limit. For example, 5 cards with 28 in
                    // the collection and a limit of 30 gives 33 > 30, so the button is disabled
                    // until UpdateCardCount finds room.
                    if (_gridList.Count + ProfileManager.Instance.Profile.CurrentCollection.Count > ProfileManager.Instance.Profile.CardLimit) {
                        _button.IsEnabled = false;
                        animationGlow.SetActiveRecursively(false);
                        _descrLabel.text = Localization.instance.Get("#CARD_LIMIT_EXCEED");
                    }
                }
                // The state is written back only while the loot is below Bought1, so a loot
                // reopened at Bought1 or later keeps its stored progress.
                if (_currentLoot.State < LootStates.Bought1) {
                    _currentLoot.State = _currentState;
                }
                ChangePrice();
            }

        /// <summary>
        /// Continuation handed to the reward panel. Inside a running game it sets Stop before Exit
        /// and then returns to the menu; outside a game it goes back one panel.
        /// </summary>
        private void ButtonClickedAction()
        {
            if(GameManager.Exists)
            {
                GameManager.Instance.SetState(GameStates.Stop);
                GameManager.Instance.SetState(GameStates.Exit);
                LevelManager.Instance.BackToMenu();
            }
            else
            {
                pan.Back();
            }
        }

        /// <summary>
        /// The back-panel name is set only while a game exists, before going back.
        /// </summary>
        private void ButtonClickedActionShowRewardAtATime()
        {
            if(GameManager.Exists)   //backpanel name for reward at a time in game 
            {
                pan.backPanelName = "LootMiniGame";
            }
            pan.Back();
        }

        /// <summary>
        /// Finish callback of each card effect's tween. The eventReceiver is the effect's own
        /// object, so destroying it removes the effect, and each effect unlocks the UI camera when
        /// it finishes.
        /// </summary>
        private void OnUpdateTween( UITweener tweener)
        {
            Destroy(tweener.eventReceiver);
            GUIUtils.LockUICamera(false);

        }

        /// <summary>
        /// Called by the info card's collect and trade events. It starts a mix if the game is still
        /// before the mix, or, once the picking is over, completes the loot while the profile slot
        /// still holds it and then routes like ButtonClicked.
        /// </summary>
        private void ButtonClickedWithTaleAllCheck()
        {
            if (_currentLoot.Type == LootTypes.LootGame && _currentState == LootStates.BeforeMix && !_cardsAnimation.Playing)
            {
                GUIUtils.LockUICamera(true);
                _button.IsEnabled = false;
                animationGlow.SetActiveRecursively(false);
                _cardsAnimation.AllTweensFinished -= AnimationStops;
                _cardsAnimation.AllTweensFinished += AnimationStops;
                _cardsAnimation.Refresh();
                _cardsAnimation.Play(dir);
                PlayMixFX();
                dir = !dir;
            }
            // && binds tighter than ||, so this reads as (Bought1 or later and LootGame) or
            // (Opened or later and Booster).
            if (_currentState >= LootStates.Bought1 && _currentLoot.Type == LootTypes.LootGame || (_currentState >= LootStates.Opened && _currentLoot.Type == LootTypes.Booster)) {
                if (!LootIsNull())
                {
                    ProfileManager.Instance.LootComplete(_daily, _preorder);
                    ClearLoot();
                }
                if(SessionReward!=null)
                {
                    // If cards are waiting in the buffer, the reward panel shows first and leaves
                    // the game through ButtonClickedAction. Otherwise the game exits straight to
                    // the menu.
                    if (ProfileManager.Instance.Profile.BufferCollection.Count > 0 )
                    {
                        rewardPanel.SetContinueAction (ButtonClickedAction);

                        pan.Manager.StartSetCurrentPanel(rewardPanel.gameObject.name);
                    }
                    else
                    {
                        GameManager.Instance.SetState(GameStates.Stop);
                        GameManager.Instance.SetState(GameStates.Exit);
                        LevelManager.Instance.BackToMenu();
                    }
                }
                else if (ProfileManager.Instance.Profile.BufferCollection.Count>0)
                {
                    rewardPanel.SetContinueAction (ButtonClickedAction);

                    pan.Manager.StartSetCurrentPanel(rewardPanel.gameObject.name);
                }
                else
                {
                    pan.Back();
                }
            }
        
        }

        /// <summary>
        /// Main button. A booster with cards takes them all and returns. A loot game before the mix
        /// starts the mix. After picking, it completes and clears the loot and leaves through the
        /// same routing as ButtonClickedWithTaleAllCheck.
        /// </summary>
        private void ButtonClicked(object sender, EventArgs e) {
            // Each card is recorded in the encyclopedia before the take-all transaction starts.
            // The rest continues in LootTakeAll_Done, and the return keeps the loot-game checks
            // below from running.
            if (_currentLoot.Type == LootTypes.Booster && !_cardsAnimation.Playing && _lootCards!=null && _lootCards.Count > 0) {
                foreach (var card in _lootCards) {
                    ProfileManager.Instance.EncyclopediaOpenCard(card);
                }
                ProfileManager.Instance.LootTakeAll(_daily, _preorder).Done += LootTakeAll_Done;
                return;
            }


            // Starting a mix locks the UI camera and disables the button until the mix's second
            // pass ends in AnimationStops. The handler is removed before it is added so it never
            // runs twice.
            if (_currentLoot.Type == LootTypes.LootGame && _currentState == LootStates.BeforeMix && !_cardsAnimation.Playing) {
                GUIUtils.LockUICamera(true);
                _button.IsEnabled = false;
                animationGlow.SetActiveRecursively(false);
                _cardsAnimation.AllTweensFinished -= AnimationStops;
                _cardsAnimation.AllTweensFinished += AnimationStops;
                _cardsAnimation.Refresh();
                _cardsAnimation.Play(dir);
                PlayMixFX();
                dir = !dir;
            }
            // The loot is completed on the server side only while its profile slot is still
            // filled, and the slot is then emptied.
            if (_currentState >= LootStates.Bought1 && _currentLoot.Type == LootTypes.LootGame && !LootIsNull()) {
                    ProfileManager.Instance.LootComplete(_daily, _preorder);
                    ClearLoot();
            }
            if (_currentState >= LootStates.Opened && _currentLoot.Type == LootTypes.Booster && !LootIsNull()) {
                ClearLoot();
            }
            if (_currentState >= LootStates.Bought1 && _currentLoot.Type == LootTypes.LootGame || (_currentState >= LootStates.Opened && _currentLoot.Type == LootTypes.Booster)) {
                if(SessionReward!=null)
                {
                    if (ProfileManager.Instance.Profile.BufferCollection.Count > 0 )
                    {
                        rewardPanel.SetContinueAction (ButtonClickedAction);

                        pan.Manager.StartSetCurrentPanel(rewardPanel.gameObject.name);
                    }
                    else
                    {
                        GameManager.Instance.SetState(GameStates.Stop);
                        GameManager.Instance.SetState(GameStates.Exit);
                        LevelManager.Instance.BackToMenu();
                    }
                }
                else if (ProfileManager.Instance.Profile.BufferCollection.Count>0)
                {
                    rewardPanel.SetContinueAction (ButtonClickedAction);

                    pan.Manager.StartSetCurrentPanel(rewardPanel.gameObject.name);
                }
                else
                {
                    pan.Back();
                }
            }
        }


        /// <summary>
        /// Runs when the take-all transaction ends. On error it returns and leaves the grid
        /// untouched. Otherwise each card is replaced by an effect that flies to a target chosen by
        /// its category, and the panel moves on at once without waiting for the effects.
        /// </summary>
        private void LootTakeAll_Done(ITransaction sender)
        {
            if (sender.Error != null) {
                //словили ошибку - принимающий метод (прочитать про Action<T>) должен 
                //сначала проверить ошибки и рефрешнуть миньоны	
                return;
            }

            float tempX = Screen.height * limitCardTarget.position.x / 2;
            float tempY = Screen.width * limitCardTarget.position.y / 2;
            Vector3 tempVector = new Vector3(tempX, tempY, -300);
            // Destroyed Unity objects compare equal to null, so slots whose cards were already
            // removed are skipped.
            foreach (var item in _gridList)
            {
                if(item!=null)
                {
                    var fx = (Instantiate(FxUsingCard) as GameObject).GetComponent<Transform>();
                    fx.transform.parent = base.transform.parent;
                    fx.transform.position = new Vector3(item.transform.position.x * 500, item.transform.position.y * 500 - 20, -200);

                    Vector3 tempItemVector;
                    // Gold, Silver and Exp cards fly to their own targets. Any other category uses
                    // tempVector, built from limitCardTarget.
                    switch (item.Card.Params.Category)
                    {
                        case CardCategories.Gold:
                            tempItemVector = goldCardTarget.transform.position;
                        break;
                        case CardCategories.Silver:
                            tempItemVector = silverCardTarget.transform.position;
                        break;
                        case CardCategories.Exp:
                            tempItemVector = expaCardTarget.transform.position;
                        break;
                        default:
                             tempItemVector = tempVector;
                        break;
                    }

                    // The card object is removed at once, and the effect object takes its place on
                    // screen.
                    Destroy(item.gameObject);
                    // The camera is locked once per card and unlocked in OnUpdateTween as each
                    // effect finishes.
                    GUIUtils.LockUICamera(true);
                    fx.GetComponent<TweenPosition>().eventReceiver = fx.gameObject;
                    fx.GetComponent<TweenPosition>().from = fx.transform.position;
                    fx.GetComponent<TweenPosition>().to = tempItemVector;
                    fx.GetComponent<TweenPosition>().onFinished = OnUpdateTween;
                }
            }
            // Navigation follows right after the effects start: the reward panel if the buffer
            // holds cards, otherwise back.
            if (ProfileManager.Instance.Profile.BufferCollection.Count > 0)
            {
                rewardPanel.SetContinueAction(ButtonClickedAction);

                pan.Manager.StartSetCurrentPanel(rewardPanel.gameObject.name);
            }
            else
            {
                pan.Back();
            }
        }




        /// <summary>
        /// Ends each pass of the two-pass mix. The first pass, in BeforeMix, shuffles and plays
        /// again. The second pass, in AfterMix, sets the button to continue, applies the loot's
        /// bought or remaining rules and unlocks the camera.
        /// </summary>
        private void AnimationStops(object sender, EventArgs e)
        {
            // Removed first because the first pass adds it again for the second pass only.
            _cardsAnimation.AllTweensFinished -= AnimationStops;
            if (_currentState == LootStates.AfterMix)
            {
                _buttonIcon.spriteName = "ico_continue";
                _buttonIcon.MakePixelPerfect();
                _buttonLabel.text = Localization.instance.Get("#BTN_CONTINUE");
                tweenAlphaButton.enabled = false;
                // Past Bought1, every patch is enabled but blocked, so clicks go to the purchase
                // path.
                if (_currentLoot.State >= LootStates.Bought1) {
                    for (int i = 0; i < _gridList.Count; i++) {
                        _patchList[i].Enabled = true;
                        _patchList[i].IsBlocked = true;
                    }
                }
                // At Bought2 the price doubles, for example 100 to 200, and is pushed to the
                // patches.
                if (_currentLoot.State == LootStates.Bought2) {
                    _chancePrice *= 2;
                    ChangePrice();
                    tweenAlphaButton.enabled = true;
                }
                // At Remaining, picking is over: prices are hidden and patch clicks and rollovers
                // are switched off.
                if (_currentLoot.State >= LootStates.Remaining) {
                    ShowPrice(false);
                    foreach (var card in _patchList) {
                        if (card != null) {
                            card.Click -= SecretPatchClicked;
                            card.AllowRollOverSprite = false;
                        }
                    }
                }
                _currentState = _currentLoot.State;
                GUIUtils.LockUICamera(false);
            }
            else if (_currentState == LootStates.BeforeMix)
            {
                // First pass: the patches become clickable, and the loot game hides card info so
                // the cards can't be identified before picking.
                for (int i = 0; i < _gridList.Count; i++)
                {
                    if (_currentLoot.Type == LootTypes.LootGame)
                    {
                        _gridList[i].infoButton.isVisible = false;
                    }
                    _patchList[i].Enabled = true;
                }
                // Permutes the tween start points. For [2,0,1], tween 0 takes slot 2's old start
                // point, tween 1 takes slot 0's and tween 2 takes slot 1's.
                int[] tempSequence = ShuffleCards();
                // The start points are copied first, because assigning in place would read values
                // that the loop had already overwritten.
                System.Collections.ArrayList tempVectors = new System.Collections.ArrayList();
                for (int i = 0; i < tempSequence.Length; i++)
                {
                    tempVectors.Add(_cardsAnimation.vector3Tweens[i].from);
                }
                for (int i = 0; i < tempSequence.Length; i++)
                {
                    _cardsAnimation.vector3Tweens[i].from = (Vector3)tempVectors[tempSequence[i]];
                }
                _cardsAnimation.Refresh();
                _cardsAnimation.AllTweensFinished += AnimationStops;
                _cardsAnimation.Play(dir);
                // Slots become pickable only for a loot that has not been opened yet; a reopened
                // loot gets all slots closed. Either way the panel moves to AfterMix.
                if (_currentLoot.State < LootStates.Opened)
                {
                    for (int i = 0; i < allowToOpen.Count; i++)
                    {
                        allowToOpen[i] = 1;
                    }
                    _currentLoot.State = LootStates.AfterMix;
                }
                else
                {
                    for (int i = 0; i < allowToOpen.Count; i++)
                    {
                        allowToOpen[i] = 0;
                    }
                }
                _currentState = LootStates.AfterMix;
            }
            // Runs after both passes, so a loot at Bought1 or later gets its button back.
            if (_currentLoot.State >= LootStates.Bought1)
            {
                _button.IsEnabled = true;
                animationGlow.SetActiveRecursively(true);
            }
        }

        /// <summary>
        /// Patch click. A pickable slot (1) is opened: the state advances, the server is asked for
        /// the card, the patch and grid card are removed, and every other slot is closed. Any other
        /// slot is marked 2 and goes through the purchase path.
        /// </summary>
        private void SecretPatchClicked(object sender, EventArgs e)
        {
            if (allowToOpen[(sender as SecretCardPatchPrefabController).count] == 1)
            {
                _openedCardsCount++;
                var card = _lootCards[(sender as SecretCardPatchPrefabController).count];
            if (card != null) {
                    // Each pick moves the loot one position further in LootStates order.
                    _currentLoot.State++;
                    
                    var pat = ((sender as SecretCardPatchPrefabController).transform);
                    _openedTargetLocalScale = pat.localScale;
                    _openedTargetPos = pat.position;
                                    
                // The card is identified to the server by Id. The result arrives in
                // LootTakeCard_Done.
                ProfileManager.Instance.LootTakeCard(card.Id, _currentLoot.Type, _daily, _preorder).Done += LootTakeCard_Done;

                }
                (sender as SecretCardPatchPrefabController).Enabled = false;
                ((sender as SecretCardPatchPrefabController).card).transform.localScale = new Vector3(0, 0, 0);
                (sender as SecretCardPatchPrefabController).PlayFX();
                // Every patch that is still enabled is blocked after a pick.
                for (int i = 0; i < _patchList.Count; i++)
                {
                    if (_patchList[i] != null && _patchList[i].Enabled)
                    {
                        _patchList[i].IsBlocked = true;
                    }
                }
                // All slots are closed and their placeholders shown. The picked slot is then
                // marked -1, so SecretPatchClicked can open at most one card before the next
                // purchase.
                for (int i = 0; i < allowToOpen.Count; i++)
                {
                    allowToOpen[i] = 0;
                    _placeholderList[i].GetComponentInChildren<UISlicedSprite>().enabled = true;
                }
                allowToOpen[(sender as SecretCardPatchPrefabController).count] = -1;
                // The grid object is destroyed while _gridList keeps the reference, which Unity
                // then treats as null.
                Destroy(_gridList[(sender as SecretCardPatchPrefabController).count].gameObject);
                tweenAlphaButton.enabled = true;
                // A loot game that lands on Opened advances one more step. If that reaches Bought1
                // or later, the button comes back.
                if (_currentLoot.Type == LootTypes.LootGame && _currentLoot.State == LootStates.Opened) {
                    _currentLoot.State++;
                    if (_currentLoot.State >= LootStates.Bought1) {
                        _button.IsEnabled = true;
                        animationGlow.SetActiveRecursively(true);
                    }
                }

                _currentState = _currentLoot.State;
            }
            else
            {
                // 2 marks this slot as the one the purchase will open. Boosters confirm at once,
                // with the price at 0 from ShowAndStartGame; loot games ask the player first.
                allowToOpen[(sender as SecretCardPatchPrefabController).count] = 2;
                if (_currentLoot.Type == LootTypes.Booster) {
                    ChanceBuy_ReturnResult(sender, new ResultEventArgs("ButtonRight"));
                } else {
                    BuyMorePlease(sender, e);
                }
            }
            // Prices stay shown while the state is below Remaining and unopened cards remain.
            if (_currentState < LootStates.Remaining && _openedCardsCount < _lootCards.Count) {
                ShowPrice(true);
            }
            // Once a loot game reaches Remaining, no patch can be clicked again during this
            // showing.
            if (_currentLoot.State >= LootStates.Remaining && _currentLoot.Type == LootTypes.LootGame) {
                ShowPrice(false);
                foreach (var card in _patchList) {
                    if (card != null) {
                        card.Click -= SecretPatchClicked;
                        card.AllowRollOverSprite = false;
                    }
                }
            }
        }

        

        /// <summary>
        /// The transaction's Return value is the key of the taken card in the profile's
        /// BufferCollection. The card is shown in reward mode from the position and scale saved at
        /// click time.
        /// </summary>
        private void LootTakeCard_Done(ITransaction sender)
        {
            if (sender.Error != null) {
                //словили ошибку - принимающий метод (прочитать про Action<T>) должен 
                //сначала проверить ошибки и рефрешнуть миньоны	
                return;
            }

            //здесь у нас гарантируется, что все миньоны в Profile проапдейчены свежей инфой
            ServerActionResult result = sender.GetResult() as ReturnActionResult;
            var card = ProfileManager.Instance.Profile.BufferCollection[(result as ReturnActionResult).Return];

            infoCardController.Show(card, InfoCardController.InfoCardModes.InfoRewardMode,
                                     _openedTargetPos,
                                     _openedTargetLocalScale);
        }

        /// <summary>
        /// Only loot-game patches are affected. The flag is written to IsBlocked on each patch that
        /// still exists.
        /// </summary>
        private void ShowPrice(bool flag) {
            if (_currentLoot.Type == LootTypes.LootGame) {
                foreach (var card in _patchList) {
                    if (card != null) {
                        card.IsBlocked = flag;
                    }
                }
            }
        }

        /// <summary>
        /// Sets Enabled on every patch that still exists. Deactivation calls it with false.
        /// </summary>
        private void ShowPatch(bool flag) {
            foreach (var card in _patchList) {
                if (card != null) {
                    card.Enabled = flag;
                }
            }
        }

        /// <summary>
        /// Writes the current _chancePrice as text on every remaining patch. It must follow each
        /// change of the price.
        /// </summary>
        private void ChangePrice() {
            foreach (var card in _patchList) {
                if (card != null) {
                    card.price.text = _chancePrice.ToString();
                }
            }
        }

        /// <summary>
        /// Silver equal to the price is enough: a price of 200 with 200 silver shows the
        /// confirmation. Cancel and Yes are passed as the first and third labels, and
        /// ChanceBuy_ReturnResult treats ButtonRight as yes.
        /// </summary>
        private void BuyMorePlease(object sender, EventArgs e) {
            if (_chancePrice <= ProfileManager.Instance.Profile.Silver) {
                MessageBoxManager.Instance.Show(Localization.instance.Get("#LOOTGAME_TITLE"), string.Format(Localization.instance.Get("#CHANCE_CONFIRM"), _chancePrice),
                                                Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#YES"), ChanceBuy_ReturnResult, showCenterInfoLabel: true);
            } else {
                MessageBoxManager.Instance.Show(Localization.instance.Get("#LOOTGAME_TITLE"), Localization.instance.Get("#NOT_ENOUGHT_SILVER_CHANCE"),
                                                null, Localization.instance.Get("#CANCEL"), null, ChanceNotEnoughMoney_ReturnResult, showCenterInfoLabel: true);
            }
        }

        /// <summary>
        /// On yes, the price is taken from the profile's silver here and the waiting slot is opened
        /// through SecretPatchClicked. Opening a slot zeroes all the others and marks it -1, so at
        /// most one slot opens per purchase.
        /// </summary>
        private void ChanceBuy_ReturnResult(object sender, ResultEventArgs e) {
            if (e.ClikedButton == "ButtonRight") {
                ProfileManager.Instance.Profile.Silver -= _chancePrice;
                for (int i = 0; i < _patchList.Count; i++) {
                    if (allowToOpen[i] == 1) {
                        _patchList[i].IsBlocked = false;
                        SecretPatchClicked(_patchList[i], null);
                    }
                    if (allowToOpen[i] == 2) {
                        allowToOpen[i] = 1;
                        _patchList[i].IsBlocked = false;
                        SecretPatchClicked(_patchList[i], null);
                    }
                }
                // Each purchase doubles the next price, for example 100 to 200 to 400.
                // AnimationStops doubles it separately on reaching Bought2.
                _chancePrice *= 2;
                ChangePrice();
            } else if (e.ClikedButton == "ButtonLeft") {
                // Cancelling closes the slot that waits for this answer (2) too, or the next
                // purchase would open it instead of the slot then clicked.
                for (int i = 0; i < _patchList.Count; i++) {
                    if (allowToOpen[i] > 0) {
                        allowToOpen[i] = 0;
                    }
                }
            }
        }

        private void ChanceNotEnoughMoney_ReturnResult(object sender, ResultEventArgs e) {
            // Dismissing the not-enough-silver box closes any slot that was left marked pickable
            // or waits for a purchase (2).
            if (e.ClikedButton == "ButtonCenter") {
                for (int i = 0; i < _patchList.Count; i++) {
                    if (allowToOpen[i] > 0) {
                        allowToOpen[i] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Plays the mix particles and their sound only when they are not already playing, so a
        /// repeated start doesn't layer the sound.
        /// </summary>
        public void PlayMixFX()
        {
            if( fxCardMix!= null && !fxCardMix.isPlaying)
            {
                fxCardMix.Play();
                AudioManager.Instance.PlayGUISound("MixCards");
            }

        }
        #endregion

        #region Краситвость и логика

            /// <summary>
            /// Fisher–Yates shuffle of the slot indexes 0..n-1. For n = 3, i runs over 0 and 1,
            /// each swapping with a random index from i to 2. With 0 or 1 cards the loop doesn't
            /// run and the identity order is returned.
            /// </summary>
            private int[] ShuffleCards() {
                int[] source = new int[_lootCards.Count];
                for (int i = 0; i < _lootCards.Count; i++) {
                    source[i] = i;
                }
                // A new Random is created on each call.
                System.Random r = new System.Random();
                int randomIndex;
                for (int i = 0; i < source.Length - 1; i++) {
                    randomIndex = r.Next(i, source.Length);
                    int temp = source[i];
                    source[i] = source[randomIndex];
                    source[randomIndex] = temp;
                }
                return source;
            }

            /// <summary>
            /// Opens the info card in plain info mode for the clicked grid card, anchored at that
            /// card's transform. Slots without a card are ignored.
            /// </summary>
            private void HandleControllerInfoClick(object sender, EventArgs e) {
                var card = (sender as MediumCardController).Card;
                if (card != null) {
                    infoCardController.Show(card, InfoCardController.InfoCardModes.InfoMode, (sender as MediumCardController).GetComponent<Transform>());
                }
            }

            /// <summary>
            /// Runs after the info card collects a card. It finishes the loot when the live Cards
            /// collection is empty, or holds 2 in a loot game, and then refreshes the card-limit
            /// state.
            /// </summary>
            private void CollectCard(object sender, EventArgs e) {
                if (_currentLoot.Cards.Count == 0 || (_currentLoot.Cards.Count == 2 && _currentLoot.Type==LootTypes.LootGame)) {
                    ButtonClickedWithTaleAllCheck();
                }
                UpdateCardCount();
            }

            /// <summary>
            /// Same rule as CollectCard, run after a trade from the info card.
            /// </summary>
            private void TraidResult(object sender, ResultEventArgs e) {
                if (_currentLoot.Cards.Count == 0 || (_currentLoot.Cards.Count == 2 && _currentLoot.Type == LootTypes.LootGame)) {
                    ButtonClickedWithTaleAllCheck();
                }
                UpdateCardCount();
            }

            private void UpdateCardCount() { 
                int count = ProfileManager.Instance.Profile.CurrentCollection.Count;
                int limit = ProfileManager.Instance.Profile.CardLimit;
                string label = string.Format(Localization.instance.Get("#CARD_COUNT_LABEL"), count, limit);
                if (count >= limit) {
                    label += " " + Localization.instance.Get("#U_CANT_ADD_CARD");
                }
                // A booster's button comes back once its remaining cards fit the limit. For
                // example, 5 cards with 25 in the collection and a limit of 30 gives 30 ≤ 30.
                if (_currentLoot.Type == LootTypes.Booster && _currentLoot.Cards.Count + count <= limit) {
                    _descrLabel.text = string.Empty;
                    _button.IsEnabled = true;
                    animationGlow.SetActiveRecursively(true);
                }
            }

            private void CurrentCollection_PropertiesChanged(object sender, com.fenbenix.objectmodel.PropertiesChangedEventArgs e) {
        }

            /// <summary>
            /// Checks the slot chosen by the flags: daily before preorder before the regular loot.
            /// </summary>
            private bool LootIsNull() {
                if (_daily) {
                    return ProfileManager.Instance.Profile.Daily == null;
                } else if (_preorder) {
                    return ProfileManager.Instance.Profile.Preorder == null;
                } else {
                    return ProfileManager.Instance.Profile.Loot == null;
                }
            }

            /// <summary>
            /// Empties the same slot that LootIsNull checks, in the same order, so the two always
            /// agree.
            /// </summary>
            private void ClearLoot() {
                if (_daily) {
                    ProfileManager.Instance.Profile.Daily = null;
                } else if (_preorder) {
                    ProfileManager.Instance.Profile.Preorder = null;
                } else {
                    ProfileManager.Instance.Profile.Loot = null;
                }
            }

        #endregion
        #endregion

        /// <summary>
        /// Drops the profile subscriptions in case the object is destroyed while the panel is
        /// active. The check skips this when no ProfileManager instance exists.
        /// </summary>
        private void OnDestroy() {
            if (ProfileManager.Instance != null) {
                ProfileManager.Instance.Profile.PropertiesChanged -= Profile_PropertiesChanged;
                ProfileManager.Instance.Profile.CurrentCollection.PropertiesChanged -= CurrentCollection_PropertiesChanged;
            }
        }
}
