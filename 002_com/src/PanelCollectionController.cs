/*
 * Drives the card collection screen, with three filtered card lists (tower, enchant, magic) beside
 * a deck view of slots. Awake wires panel lifecycle events, list item creation and deck slot drag,
 * drop and click to this controller. A card reaches the deck either by a downward drag from a
 * list, which Update follows until OnDrop, or by checking a list card and then clicking a slot in
 * CardDeckInfoCall. Both paths store the placed card's id in dragCard.name, which SetNewCard reads
 * to write the changed deck slots to the profile. _isDragCard, selectedCard and sourceDragCard
 * carry that state between handlers, and CleanAllSelection resets it.
 */
using System;
using com.fenbenix.td.core;
using UnityEngine;

public class PanelCollectionController : MonoBehaviour
{
	private UIPanelController panelControl;
	private bool _isDragCard;
	private bool _isDeckSwipe;
	private bool _isActiveScale;
	MediumCardController sourceDragCard;
	public UIListHelper listTower;
	public CardFilter towerFilter;
	public UIListHelper listEnchant;
	public CardFilter enchantFilter;
	public UIListHelper listMagic;
	public CardFilter magicFilter;
	public DragCardController dragCard;
	public UILabel noCardLabel;
	public DeckPanelViewController deckView;
	public UITabControl tabControl;
	public Camera cam;
	public InfoCardController infoCardController;
	public MediumCardController selectedCard;
	CardCategories currentCardCategory;

	void Awake()
	{	
		selectedCard = null;
		currentCardCategory = CardCategories.Tower;
		
		UIPanelController panelController = gameObject.GetComponent<UIPanelController>();
		if (panelController != null)
		{
			
			// Both start events refresh the deck and the lists, so the panel is current before its
			// opening animation plays.
			panelController.EventStart += OnActivating;
			panelController.EventStartActivating += OnActivating;
			panelController.EventStartDeactivating += OnDeactivating;
			panelController.EventActivated += EventActivated;
		}

		if (!infoCardController)
		{	GameObject guiCameraObject = GameObject.Find ("GUICamera");				
			Transform itemTransform = guiCameraObject.transform.FindChild("InfoCardPrefab");

			if(itemTransform != null){
				infoCardController = itemTransform.GetComponent<InfoCardController>();
			}
		}
		
		panelControl = GetComponent<UIPanelController>();
		if (panelControl != null)
		{
			// The tab is switched again once activation finishes, so the label and the highlighted
			// deck panel match the tab that ends up visible.
			panelControl.EventActivated += AllTweenFinish;
			panelControl.EventStartActivating += Event_StartActivatingPanel;
		}
		
		if (tabControl != null)
		{
			tabControl.panelManager.CurrentPanelChanged += SwitchTab;
		}
		if (listTower != null)
		{
			listTower.UpdatingItem += HandleListUpdatingItem;
			listTower.namePrefix = "Tower";
		}
		if (listEnchant != null)
		{
			listEnchant.UpdatingItem += HandleListUpdatingItem;
			listEnchant.namePrefix = "Enchant";
		}
		if (listMagic != null)
		{
			listMagic.UpdatingItem += HandleListUpdatingItem;
			listMagic.namePrefix = "Magic";
		}
		// Deck slot objects can be replaced, so handlers are rebound whenever the deck's items
		// change.
		deckView.changeItemsInDeck += ResetEventForDeckItems;
	}
	void Start()
	{
		ResetEventForDeckItems(null, null);
	}

	
	
	/// <summary>
	/// Removing before adding keeps exactly one subscription per slot, since removing a handler
	/// that was never added does nothing, so repeated calls never make a drop fire twice.
	/// </summary>
	public void ResetEventForDeckItems(object sender, EventArgs ar)
	{
		foreach (ViewDeckItem it in deckView.hashCardsLists)
		{
			it.onDropDelegate -= OnDrop;
			it.onDropDelegate += OnDrop;
			it.onDragDelegate -= OnDrag;
			it.onDragDelegate += OnDrag;
			it.onCardClickDelegate -= CardDeckInfoCall;
			it.onCardClickDelegate += CardDeckInfoCall;
			it.panel = GetComponent<UIPanelController>();
		}
	}
	void EventActivated(object sender, EventArgs ar)
	{
		// Entering the panel clears the profile's "NewCollection" flag and re-subscribes to trade
		// results without duplicating the subscription.
		ProfileManager.Instance.Profile.Set("NewCollection", false);
		ProfileManager.Instance.PanelEnter(gameObject.name);

        if (infoCardController != null)
        {
            infoCardController.EventTraidResult -= HandleInfoCardControllerEventTraidResult;
            infoCardController.EventTraidResult += HandleInfoCardControllerEventTraidResult;
        }

	    if (HintManager.Instance != null) HintManager.Instance.ShowUnlockScreen(UnlockScreen.Collection);        
        TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "CollectionPanel");
	}
	void OnActivating(object sender, EventArgs ar)
	{
		deckView.UpdateDeck();
		
		if (towerFilter != null ) towerFilter.UpdateList();
		if (enchantFilter != null) enchantFilter.UpdateList();
		if (magicFilter != null) magicFilter.UpdateList();
		
		SwitchTab(null, null);
	}

	/// <summary>
	/// Only a sale is handled: the checked card is unchecked, and then the list of the sold card's
	/// category, the empty-list label and the deck are refreshed.
	/// </summary>
	void HandleInfoCardControllerEventTraidResult(object sender, ResultEventArgs e)
	{
		if(e.ClikedButton == "SoldCard"){
			if(selectedCard != null) selectedCard.IsChecked = false;
			com.fenbenix.td.model.Card card = e.Content as com.fenbenix.td.model.Card;
			switch(card.Params.Category){
				case CardCategories.Tower:
					towerFilter.UpdateList();
					ShowLabelNoCard(listTower);
					break;
				case CardCategories.Enchant:
					enchantFilter.UpdateList();
					ShowLabelNoCard(listEnchant);
					break;
				case CardCategories.Magic:
					magicFilter.UpdateList();
					ShowLabelNoCard(listMagic);
					break;
			}
			deckView.UpdateDeck();
		}
	}
	void OnDeactivating(object sender, EventArgs ar)
	{
		if (infoCardController != null)
		{
			infoCardController.EventTraidResult -= this.HandleInfoCardControllerEventTraidResult;
		}

		deckView.SetSelectedPanels(DeckPanelViewController.DeckPanels.NONE);
		
		
		// A Status of 0 marks an unseen card; leaving the panel marks all of them seen and reports
		// this once with a null card.
		bool isNew = false;
		foreach (com.fenbenix.td.model.Card card in ProfileManager.Instance.Profile.CurrentCollection.Values)
		{
			if (card.Status == 0)
			{
				card.Status = 1;
				isNew = true;
			}
		}
		if (isNew)
		{
			ProfileManager.Instance.CardShown(null);
		}
	}
	void HandleListUpdatingItem(object sender, UIListHelper.UpdateItemArgs e)
	{
		if (e.Item != null)
		{
			MediumCardController cont = e.Item.GetComponent<MediumCardController>();
			com.fenbenix.td.model.Card card = e.Content as com.fenbenix.td.model.Card;

			// Handlers are attached only when the list creates a new item, so reused items are not
			// subscribed again; the card data is reapplied every time.
			if (e.IsNew)
			{
				DragDirect dragButton = cont.gameObject.GetComponent<DragDirect>();
				dragButton.DragCompleted += this.DragCard;
				cont.Click += HandleControllerClick;
				cont.InfoClick += HandleControllerInfoClick;
				cont.IsCheckedChanged += this.HandleControllerIsCheckedChanged;
				cont.IsSetMaxSprite = false;
			}
			if (cont != null)
			{
				cont.Card = card;

                cont.LockVisible = false;
				cont.checkOnClick = true;
				if (card.Status == 0) cont.SetAsNew(true);
				else cont.SetAsNew(false);
			}
		}
	}
	public void CheckSelectedInDeck(UIListHelper lh)
	{
		for (int i = 0; i < lh.Items.Count; i++)
		{
			lh.Items[i].GetComponent<MediumCardController>().SetInDeck();
		}
	}

	/// <summary>
	/// Keeps at most one checked card, and the handler is removed while the previous card is
	/// unchecked so that call does not re-enter here. Example: with A checked, checking B silently
	/// unchecks A, sets selectedCard to B and lights the deck slots of the current category. While
	/// a drag is active, any check is undone at once.
	/// </summary>
	private void HandleControllerIsCheckedChanged(object sender, EventArgs e)
	{
		MediumCardController card = sender as MediumCardController;
		if(!_isDragCard)
		{
			if(card.IsChecked)
			{
				if(selectedCard != null)
				{
					selectedCard.IsCheckedChanged -= this.HandleControllerIsCheckedChanged;
					selectedCard.IsChecked = false;
					selectedCard.IsCheckedChanged += this.HandleControllerIsCheckedChanged;
				}
				selectedCard = card;
				deckView.LightOnInDeck(currentCardCategory, true);
			}
			else if(selectedCard == card)
			{
				deckView.LightOnInDeck(currentCardCategory, false);
				selectedCard = null;
			}
		}
		else
		{
			card.IsCheckedChanged -= this.HandleControllerIsCheckedChanged;
			card.IsChecked = false;
			card.IsCheckedChanged += this.HandleControllerIsCheckedChanged;
			return;
		}
	}

	/// <summary>
	/// Opening info on an unseen card marks it seen and reports it to the profile before the info
	/// card is shown.
	/// </summary>
	void HandleControllerInfoClick(object sender, EventArgs e)
	{
		MediumCardController cont = sender as MediumCardController;
		if (cont.Card != null)
		{
			if (cont.Card.Status == 0)
			{
				cont.SetAsNew(false);
				cont.Card.Status = 1;
				
				ProfileManager.Instance.CardShown(cont.Card);
			}

			infoCardController.Show(cont.Card, InfoCardController.InfoCardModes.CollectionMode, cont.borderSprite.transform);
		}
	}
	void HandleControllerClick(object sender, EventArgs e)
	{
		TutorialManager.Instance.OnTrigger(TutorialTrigger.SelectCard, string.Empty);
	}

	
	
	
	/// <summary>
	/// Three cases: with no card selected, the slot's card info is shown; with a selection and a
	/// locked buyable slot, the selection is cancelled; otherwise the selected card's id goes into
	/// dragCard.name so that SetNewCard places it in this slot.
	/// </summary>
	public void CardDeckInfoCall(ViewDeckItem vdi)
	{
		if (selectedCard == null)
		{
			if(vdi.cardItem != null)
				infoCardController.Show(vdi.cardItem, InfoCardController.InfoCardModes.CollectionMode, vdi.border.transform);
		}
		else if (selectedCard != null && vdi.GetState() == ViewDeckItem.ViewState.VS_LockCanBuy)
		{
			CleanAllSelection();
		}
		else
		{
			TutorialManager.Instance.OnTrigger(TutorialTrigger.SelectCard, vdi.name);
			dragCard.name = selectedCard.Card.Id;
			SetNewCard(vdi);
			CleanAllSelection();
			deckView.UpdateDeck();
		}
	}
	
	/// <summary>
	/// Ignored while a tutorial is shown. A "DOWN" drag starts carrying the card and lights the
	/// deck panel; "LEFT" and "RIGHT" instead scroll the current tab's list by 10 pixels.
	/// </summary>
	void DragCard(object sender, EventArgs ar)
	{
		if (!TutorialManager.Instance.isShown)
		{	
			DragDirect dragButton = (DragDirect)sender;
			if (dragButton.KEY_DIRECT.Equals("DOWN"))
			{
				_isDragCard = true;
				MediumCardController c = dragButton.gameObject.GetComponent<MediumCardController>();
				
				UITweenContainer cont = c.gameObject.GetComponent<UITweenContainer>();
				cont.Play(false);
				sourceDragCard = c;
				dragCard.Card = c.Card;
				dragCard.name = c.Card.Id;
				deckView.LightOnCurrentDeckPanel(true);
			}
			else if (dragButton.KEY_DIRECT.Equals("LEFT"))
			{
				Vector2 newMove = new Vector2(10,0);
				tabControl.panelManager.CurrentPanel.GetComponentInChildren<ListSlide> ().Drag (newMove);
			}	
			else if (dragButton.KEY_DIRECT.Equals("RIGHT"))
			{
				Vector2 newMove = new Vector2(-10,0);
				tabControl.panelManager.CurrentPanel.GetComponentInChildren<ListSlide> ().Drag (newMove);
			}
		}
	}

	
	/// <summary>
	/// Dragging from an occupied deck slot starts a drag of that slot's card and sets _isDeckSwipe,
	/// which changes how SetNewCard handles the card's old slot.
	/// </summary>
	public void OnDrag(GameObject go, Vector2 delta)
	{
		if (!TutorialManager.Instance.isShown)
		{
			ViewDeckItem vdi = go.GetComponent<ViewDeckItem>();
			if (vdi && vdi.cardItem != null)
			{
				_isDeckSwipe = true;
				_isDragCard = true;
				dragCard.Card = vdi.cardItem;
				dragCard.name = vdi.cardItem.Id;
			}
		}
	}
	/// <summary>
	/// The dragged card's category comes from its id; an unknown id leaves Other. The card is
	/// placed only when that category equals the slot's and the slot is not locked for purchase,
	/// and every drop ends the drag and clears selection.
	/// </summary>
	public void OnDrop(GameObject dropGO, GameObject dragGO)
	{
		if (!TutorialManager.Instance.isShown)
		{
			ViewDeckItem dropCard = dropGO.GetComponent<ViewDeckItem>();
			CardCategories category = CardCategories.Other;
			com.fenbenix.td.model.Card cardTemp; 
			if(ProfileManager.Instance.Profile.CurrentCollection.TryGetValue(dragCard.name, out cardTemp))
			{
				category = cardTemp.Params.Category;
			}
			if (dropCard != null && 
			    category == dropCard.cardCategory &&
			    _isDragCard && 
			    dropCard.GetState() != ViewDeckItem.ViewState.VS_LockCanBuy)
			{
				SetNewCard(dropCard);
			}
			_isDragCard = false;
			CleanAllSelection();
		}
	}
	
	/// <summary>
	/// If the card already sits in another slot, that slot is emptied when the target is empty, or
	/// receives the target's card when the target is occupied. Example: X in slot 0 dropped on slot
	/// 2 holding Y gives slot 0 = Y and slot 2 = X. All changed slots go to the profile in one
	/// ChangedDeck call.
	/// </summary>
	void SetNewCard(ViewDeckItem dropCard)
	{
		com.fenbenix.td.model.Card card = ProfileManager.Instance.Profile.CurrentCollection[dragCard.name];
		var slots = new System.Collections.Generic.List<com.fenbenix.td.model.DeckSlot>();

		if (card.Params.Category == dropCard.cardCategory)
		{
			foreach (ViewDeckItem hash in deckView.hashCardsLists)
			{
				if (hash.cardItem != null && hash.cardItem.Key == card.Key)
				{
					if (dropCard.GetState() == ViewDeckItem.ViewState.VS_Empty)
					{
						var ds = ProfileManager.Instance.Profile.GetDeckSlot(dropCard.cardCategory, hash.index);
						ds.CardId = string.Empty;
						slots.Add(ds);	

						break;
					}
					else if (dropCard.GetState() == ViewDeckItem.ViewState.VS_Normal)
					{
						// On a swipe from the deck the old slot's view is not changed here; only
						// its stored slot data is updated.
						if (!_isDeckSwipe)
						{
							hash.SetCard(dropCard.cardItem);
						} 


						var ds = ProfileManager.Instance.Profile.GetDeckSlot(dropCard.cardCategory, hash.index);
						ds.CardId = dropCard.cardItem.Id;
						slots.Add(ds);	

						break;
					}
				}
			}
			
			var dsnew = ProfileManager.Instance.Profile.GetDeckSlot(dropCard.cardCategory, dropCard.index);
			dsnew.CardId = card.Id;
			slots.Add(dsnew);	



			ProfileManager.Instance.ChangedDeck(dropCard.cardCategory, slots.ToArray());

			deckView.UpdateDeck();
			
			
			
			// Only the tower and magic lists have their in-deck marks refreshed here.
			CheckSelectedInDeck(listTower);
			CheckSelectedInDeck(listMagic);


			AudioManager.Instance.PlayGUISound("SetOfCard");   
		}
	}

	/// <summary>
	/// Resets every drag and selection state: the drag card is parked far off screen at y 10000,
	/// highlights are turned off, tweens on the dragged and source cards play forward again, and
	/// unchecking selectedCard lets the check handler clear it.
	/// </summary>
	void CleanAllSelection()
	{
		_isDragCard = false;
		this.dragCard.transform.localPosition = new Vector3(0f, 10000f, -200f);
		deckView.LightOnCurrentDeckPanel(false);
		foreach (ViewDeckItem dv in deckView.hashCardsLists)
		{
			dv.LightOn(false);
		}
		if (sourceDragCard != null)
		{
			dragCard.GetComponent<UITweenContainer>().Play(true);
			UITweenContainer cont = sourceDragCard.gameObject.GetComponent<UITweenContainer>();
			cont.Play(true);
			sourceDragCard = null;
		}
		if (selectedCard != null)
			selectedCard.IsChecked = false;
	}
	
	void AllTweenFinish(object sender, EventArgs ar)
	{
		SwitchTab(null, null);
	}
	
	/// <summary>
	/// Refreshes the first tab's slide at the start of activation.
	/// </summary>
	void Event_StartActivatingPanel(object sender, EventArgs ar)
	{
		tabControl.panelManager.panels[0].GetComponentInChildren<ListSlide>().UpdateSlide();
	}
	
	void ShowLabelNoCard(UIListHelper list)
	{
		if (list.Items.Count == 0)
			noCardLabel.enabled = true;
		else
			noCardLabel.enabled = false;
	}

	/// <summary>
	/// Clears any drag or selection first so it does not carry across tabs, then maps the tab's
	/// name to a deck panel and a category; the Enchant tab shows no deck panel.
	/// </summary>
	void SwitchTab(object sender, EventArgs ar)
	{
		CleanAllSelection();
		if (tabControl != null && tabControl.panelManager.CurrentPanel != null)
		{
			switch (tabControl.panelManager.CurrentPanel.name)
			{
				case "Tower":
					deckView.SetSelectedPanels(DeckPanelViewController.DeckPanels.TOWER);
					ShowLabelNoCard(listTower);
					currentCardCategory = CardCategories.Tower;
					break;
				case "Enchant":
					deckView.SetSelectedPanels(DeckPanelViewController.DeckPanels.NONE);
					ShowLabelNoCard(listEnchant);
					currentCardCategory = CardCategories.Enchant;
					break;
				case "Magic":
					deckView.SetSelectedPanels(DeckPanelViewController.DeckPanels.MAGIC);
					ShowLabelNoCard(listMagic);
					currentCardCategory = CardCategories.Magic;
					break;
			}
			tabControl.panelManager.CurrentPanel.GetComponentInChildren<ListSlide>().UpdateSlide();
		}
	}
	
	
	/// <summary>
	/// Casts a ray from cam through the mouse position against each slot's collider and returns the
	/// first slot hit, or null.
	/// </summary>
	public ViewDeckItem CheckOver(Vector3 touch)
	{
		
		foreach (ViewDeckItem hash in deckView.hashCardsLists)
		{
			Collider c = hash.GetComponent<Collider>();
			RaycastHit hit;
			if (c.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity))
			{
				return hash;
			} 
		}
		return null;
	}

	/// <summary>
	/// While dragging, the drag card follows the first touch or the held mouse, offset to the
	/// camera's centre: a 1024x768 view with a touch at (612,484) gives local (100,100,-200). Only
	/// the hovered slot stays lit, and the card scales to 1.3 once on entering a slot and back on
	/// leaving, tracked by _isActiveScale. Releasing the pointer cancels the drag.
	/// </summary>
	void Update()
	{
		if (_isDragCard)
		{
			Vector2 touchPos = new Vector2(0, 1000);
			bool isTouch = false;
			if (Input.touchCount > 0)
			{
				touchPos = Input.touches[0].position;
				isTouch = true;
			} else if (Input.GetMouseButton(0))
			{
				touchPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				isTouch = true;
			}
			
			if (isTouch)
			{
				Rect rectCam = cam.pixelRect;
				this.dragCard.transform.localPosition = new Vector3(
					touchPos.x - (rectCam.width / 2), 
					touchPos.y - (rectCam.height / 2), 
					-200f);
				ViewDeckItem mapTile = CheckOver(new Vector3(touchPos.x, touchPos.y, Input.mousePosition.z));
				
				if (mapTile != null)
				{
					mapTile.LightOn(true);
				}
				{
					foreach (ViewDeckItem hash in deckView.hashCardsLists)
					{
						if (hash.isLightOn() && !hash.Equals(mapTile))
						{
							hash.LightOn(false);
						}
					}
				}
				if (!_isActiveScale && mapTile != null)
				{
					_isActiveScale = true;
					this.dragCard.transform.localScale = new Vector3(1.3f, 1.3f, 1f);
					this.dragCard.GetComponent<UITweenContainer>().Play(false);
				}
				else if (_isActiveScale && mapTile == null)
				{
					_isActiveScale = false;
					this.dragCard.transform.localScale = new Vector3(1f, 1f, 1f);
					this.dragCard.GetComponent<UITweenContainer>().Play(true);
				}
			}
			else
			{
				CleanAllSelection();
			}
		}
	}


}
