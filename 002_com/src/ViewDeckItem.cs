/*
 * Displays one deck slot, which is either a card with its cost, rarity frame and evolution badge,
 * or an empty, locked or purchasable slot. Awake hooks click, press, drag and drop events. Drag
 * and drop are forwarded to subscribers, and a click is forwarded too unless a drag came first.
 * Clicking an empty purchasable slot checks the player's gold or silver against the slot talent's
 * price and opens either a refusal or a confirmation box; confirming buys the talent and, on
 * success, turns the slot empty and raises needUpdateDeck. SetCard fills the visuals from card
 * data and SetState toggles which parts are shown.
 */
using UnityEngine;
using com.fenbenix.td.model;
using com.fenbenix.td.core;

public class ViewDeckItem : MonoBehaviour {
	public enum ViewState {
		VS_Lock,
		VS_LockCanBuy,
		VS_Empty,
		VS_Normal,
		VS_Light 
	}
	
	/// <summary>
	/// Current visual state; it is VS_Lock, the first enum value, until SetState is called.
	/// SetState reads it before overwriting it, which the VS_Light case depends on.
	/// </summary>
	ViewState _state;
	
	public int           index;
	public Card  		cardItem;
	public CardCategories cardCategory;
	public AtlasArraySprite mainSprite;
	public UISprite      lockSprite;
	public UISprite      flashSprite;
	public IconTextFieldController price;
	public BoxCollider   bCollider;
	public UISprite      evolveLevel;
	public UISprite		decoVenzil;
	public UISprite		evolveBg;
	public UISprite		border;
	public UIImageButton overSprite;
	public UIPanelController panel;
	
	/// <summary>
	/// Cleared by OnCardDrag when a drag moves far enough, so the click that follows is ignored
	/// once.
	/// </summary>
	private bool isTap = true;
	
	#region Delegates
	public delegate void OnDropDelegate(GameObject dropGO, GameObject dragGO);
    public delegate void OnDragDelegate(GameObject go, Vector2 delta);
	public delegate void OnCardClickDelegate( ViewDeckItem vdi );
	public event OnDropDelegate onDropDelegate;
    public event OnDragDelegate onDragDelegate;
	public event OnCardClickDelegate onCardClickDelegate;
	public event System.EventHandler needUpdateDeck;
	#endregion
	
	/// <summary>
	/// Registers the four handlers on this object's event listener; nothing here unsubscribes them.
	/// </summary>
	void Awake() {
		UIEventListener.Get(gameObject).onClick += OnCardClick;
		UIEventListener.Get(gameObject).onPress += OnCardPress;
		UIEventListener.Get(gameObject).onDrag  += OnCardDrag;
        UIEventListener.Get(gameObject).onDrop  += OnCardDrop;
	}
 
	void Start() {}
 
	/// <summary>
	/// onCardClickDelegate fires for every accepted click, filled slot or not; only an empty slot
	/// in VS_LockCanBuy goes on to the purchase flow, and currencies other than gold and silver
	/// open no box.
	/// </summary>
	public void OnCardClick(GameObject go) {
		if ( isTap == false ) { isTap = true; return; } //в этом фриме был совершен драг, игнорируем клик.
		
		isTap = true;
		if ( onCardClickDelegate != null ) onCardClickDelegate(this);
		if ( cardItem != null ) return;
		
		if ( _state == ViewState.VS_LockCanBuy ) {
			// The talent for adding a slot depends on this slot's cardCategory.
			var talent = ProfileManager.Instance.Profile.GetTalentForAddDeckSlot( cardCategory );
			if (talent.TalentSL.currency == Currency.Gold) {
				// Not enough gold: the box is shown without a result handler, so closing it does
				// nothing further.
				if(talent.TalentSL.price > ProfileManager.Instance.Profile.Gold){
					MessageBoxManager.Instance.ShowTalentBox(Localization.instance.Get("#NOT_ENOUGHT_GOLD_TALENT"),
						                                        null, 
						                                        talent.TalentSL, 
						                                        null, 
						                                        Localization.instance.Get("#OK"),
						                                        null);
				} else {
					MessageBoxManager.Instance.ShowTalentBox(Localization.instance.Get("#TALENTS_CONFIRM"),
						                                        new System.EventHandler<ResultEventArgs>(DialogBuy_ReturnResult),
						                                        talent.TalentSL, 
						                                        Localization.instance.Get("#CANCEL"),
						                                        null,
						                                        Localization.instance.Get("#YES"));
				}
			} else if (talent.TalentSL.currency == Currency.Silver) {
				if(talent.TalentSL.price > ProfileManager.Instance.Profile.Silver){
					MessageBoxManager.Instance.ShowTalentBox(Localization.instance.Get("#NOT_ENOUGHT_SILVER_TALENT"),
						                                        null, 
						                                        talent.TalentSL, 
						                                        null, 
						                                        Localization.instance.Get("#CANCEL"),
						                                        null);
				} else {
					MessageBoxManager.Instance.ShowTalentBox(Localization.instance.Get("#TALENTS_CONFIRM"),
						                                        new System.EventHandler<ResultEventArgs>(DialogBuy_ReturnResult),
						                                        talent.TalentSL, 
						                                        Localization.instance.Get("#CANCEL"),
						                                        null,
						                                        Localization.instance.Get("#YES"));
				}
			}
		}
	}
	
	public void OnCardPress(GameObject go, bool isPressed) {
	}
	
	public void OnCardDrag(GameObject go, Vector2 delta) {
		// While the tutorial is shown, drags are swallowed and not forwarded.
		if ( TutorialManager.Instance.isShown ) return;
		if ( onDragDelegate != null ) onDragDelegate(go, delta);
		// The drag is forwarded before this check, so subscribers see even small moves. A squared
		// length above 10, a move longer than about 3.16 units in one event, marks the gesture as
		// a drag.
		if ( delta.SqrMagnitude() > 10 ) isTap = false;
	}
	
	public void OnCardDrop(GameObject dropGO, GameObject dragGO) {
		if ( TutorialManager.Instance.isShown ) return;
		if ( onDropDelegate != null ) onDropDelegate(dropGO, dragGO);
	}
	
	/// <summary>
	/// Only the right-hand button buys. The talent is looked up again here rather than kept from
	/// the click.
	/// </summary>
	private void DialogBuy_ReturnResult(object sender, ResultEventArgs e) {
        if (e.ClikedButton == "ButtonRight")
        {
			var t = ProfileManager.Instance.Profile.GetTalentForAddDeckSlot( cardCategory );
			var transaction = ProfileManager.Instance.BuyTalent(t);
			transaction.Done += BuyTalent_Done;
        }
    }
	
	/// <summary>
	/// On a failed transaction the slot keeps its state and nothing is raised; on success the slot
	/// becomes empty and needUpdateDeck notifies the owner.
	/// </summary>
	private void BuyTalent_Done(com.fenbenix.td.transaction.ITransaction sender) {
		if (sender.Error != null) {
			return;
		}
		
		SetState( ViewState.VS_Empty );
		if ( needUpdateDeck != null ) needUpdateDeck( this, System.EventArgs.Empty );
    }

    /// <summary>
    /// On a right-button result this opens the shop; the panel controller is found in the parents
    /// once and cached in panel.
    /// </summary>
    private void DialogNotEnoughtMoney_ReturnResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
			if ( panel == null )
				panel = NGUITools.FindInParents<UIPanelController>(transform.parent.gameObject);
			panel.Manager.StartSetCurrentPanel("ShopPanel");
			panel.Manager.NextPanel.EventStartActivating += HandleEventStartActivating;
        }
    }

	/// <summary>
	/// Runs when the shop panel starts activating: it switches the shop tab to Money, then
	/// unsubscribes from the now current panel so it fires only once.
	/// </summary>
	void HandleEventStartActivating (object sender, System.EventArgs e)
	{
		panel.Manager.CurrentPanel.GetComponent<ShopPanelController>().shopTabControl.panelManager.StartSetCurrentPanel("Money");
		panel.Manager.CurrentPanel.EventStartActivating -= HandleEventStartActivating;
	}
	
	/// SetCard
	public void SetCard(com.fenbenix.td.model.Card cci) {
		// A null card only resets the frame, while sprite, price and badge keep their old values.
		// Magic cards show their cooldown and towers their prime cost; for other categories the
		// price fields are left as they were.
		cardItem = cci;
		if ( cci != null ) {
			mainSprite.spriteName = cci.Params.SpriteKey;
			if (cci.Params.Category == com.fenbenix.td.core.CardCategories.Magic) {
				price.icon.spriteName = "hourglassVerySmall";
				price.label.text = cci.Params.CooldownString;
			} else if (cci.Params.Category == com.fenbenix.td.core.CardCategories.Tower) {
				price.icon.spriteName = "primeVerySmall";
				price.label.text = cci.Params.PrimeCostsString(0);
			}
			price.icon.MakePixelPerfect();
			// None and Normal rarity share the plain frame.
			switch (cardItem.Params.Rarity) {
			case com.fenbenix.td.core.CardRarity.None:
				border.spriteName = "s_card_frame";
				break;
			case CardRarity.Normal:
				border.spriteName = "s_card_frame";
				break;
			case CardRarity.Rarity:
				border.spriteName = "s_card_frame_blue";
				break;
			case CardRarity.Unique:
				border.spriteName = "s_card_frame_purple";
				break;
			}			
			
			if(null != evolveLevel){
				string evolveLevelSprite;
				
				// Levels 1 to 3 get coloured badges; any other level uses the Transparent sprite,
				// hiding the badge.
				switch(cardItem.EvolLevel)
				{
					case 1: evolveLevelSprite = "icon_evo_green_s"; break;
					case 2: evolveLevelSprite = "icon_evo_yellow_s"; break;
					case 3: evolveLevelSprite = "icon_evo_red_s"; break;
					default: evolveLevelSprite = "Transparent"; break;
				}
					
				evolveLevel.spriteName = evolveLevelSprite;
			}
		} else	{
			border.spriteName = "s_card_frame";	
		}
	}
	
	/// <summary>
	/// Turns each part of the slot on or off for the new state. The collider is disabled only in
	/// VS_Lock, so every other state can be clicked.
	/// </summary>
	public void SetState(ViewState newState) {
		switch (newState)
        {
            case ViewState.VS_Lock:
                mainSprite.ownerSprite.enabled = false;
                lockSprite.enabled = true;
                lockSprite.spriteName = "cant_buy_lock";
                flashSprite.enabled = false;
                price.bg.enabled = false;
                price.icon.enabled = false;
                price.label.enabled = false;
                bCollider.enabled = false;
                evolveLevel.enabled = false;
                decoVenzil.enabled = false;
                evolveBg.enabled = false;
				overSprite.enabled = false;
                break;
            case ViewState.VS_Normal:
				mainSprite.ownerSprite.enabled = true;
				lockSprite.enabled = false;
				flashSprite.enabled = false;
				price.bg.enabled = true;
				price.icon.enabled = true;
				price.label.enabled = true;
                bCollider.enabled = true;
                evolveLevel.enabled = true;
                decoVenzil.enabled = true;
                evolveBg.enabled = true;
				overSprite.enabled = false;
                break;
            case ViewState.VS_LockCanBuy:
                mainSprite.ownerSprite.enabled = false;
                lockSprite.enabled = true;
				lockSprite.spriteName = "buy_slot";
                flashSprite.enabled = false;
                price.bg.enabled = false;
                price.icon.enabled = false;
                price.label.enabled = false;
                bCollider.enabled = true;
                evolveLevel.enabled = false;
                decoVenzil.enabled = false;
                evolveBg.enabled = false;
                overSprite.enabled = true;
                break;
            case ViewState.VS_Light:
                // VS_Light overlays the flash. It restores the card and price only when coming
                // from VS_Normal, and leaves the evolution, decoration and overSprite parts as
                // they were.
                if (_state == ViewState.VS_Normal)
                {
                    mainSprite.ownerSprite.enabled = true;
                    price.bg.enabled = true;
                    price.icon.enabled = true;
                    price.label.enabled = true;
                }
                lockSprite.enabled = false;
                flashSprite.enabled = true;
                bCollider.enabled = true;
                break;
            case ViewState.VS_Empty:
                mainSprite.ownerSprite.enabled = false;
                lockSprite.enabled = false;
                flashSprite.enabled = false;
                price.bg.enabled = false;
                price.icon.enabled = false;
                price.label.enabled = false;
                bCollider.enabled = true;
                evolveLevel.enabled = false;
                decoVenzil.enabled = false;
                evolveBg.enabled = false;
				overSprite.enabled = false;
				break;
			}
		// Stored after the switch so the VS_Light case above sees the previous state.
		_state = newState;
	}
	
	/// <summary>
	/// Toggles the flash alone without changing the stored state, unlike SetState(VS_Light).
	/// </summary>
	public void LightOn(bool b) {
		flashSprite.enabled = b;
	}
	
	public bool isLightOn() {
		return flashSprite.enabled;
	}
	
	public ViewState GetState() {
		return _state;
	}
}
