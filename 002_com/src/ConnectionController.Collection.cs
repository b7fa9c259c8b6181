using System;
using com.fenbenix.td.core;
using UnityEngine;

/// <summary>
/// The start's menu scene: the card collection with the deck, and the shop.
/// </summary>
public partial class ConnectionController
{
	/// <summary>
	/// The secondary menu's collection and shop panels, and the templates that their lists and
	/// deck copy (a list card, a deck slot) under an inactive holder beside them, as a panel wakes
	/// its whole tree when it shows.
	/// </summary>
	private static void CollectionScreens(MenuScreens screens, GameObject secondary)
	{
		GameObject holder = Child(secondary, "CollectionPrefabs");
		holder.SetActive(false);
		GameObject card = ListCard(holder);
		screens.SecondaryPanels.Add(CollectionPanel(screens, secondary, card, DeckSlot(holder)));
		// The forge's dialogs open the shop by its index in the secondary menu: the third.
		screens.SecondaryPanels.Insert(2, ShopPanel(screens, secondary, card));
	}

	/// <summary>
	/// "CollectionPanel", asleep until shown: PanelCollectionController over the deck (its tower
	/// and magic grids of slots, each beside the "Light" lit while a card is dragged), the drag
	/// card (a slot copy that shows the dragged card), the tab strip over the "Tower" and "Magic"
	/// tabs, each with its list of the profile's cards of that kind and the filter that sorts
	/// them, the label shown when a list is empty, the menu's camera and card popup (which the
	/// screen finds again by name), and the close button.
	/// </summary>
	private static UIPanelController CollectionPanel(MenuScreens screens, GameObject secondary, GameObject card, GameObject slot)
	{
		UIPanelController panel = BlankPanel(secondary, "CollectionPanel");
		GameObject go = panel.gameObject;
		PanelCollectionController collection = go.AddComponent<PanelCollectionController>();
		collection.deckView = Child(go, "Deck").AddComponent<DeckPanelViewController>();
		collection.deckView.gameObject.AddComponent<EqualizationStruct>();
		collection.deckView.ViewCardItemPref = slot;
		collection.deckView.towerDeckPanel = DeckGrid(collection.deckView.gameObject, "TowerDeck");
		collection.deckView.magicDeckPanel = DeckGrid(collection.deckView.gameObject, "MagicDeck");
		GameObject drag = Child(go, "DragCard");
		drag.AddComponent<UITweenContainer>();
		collection.dragCard = drag.AddComponent<DragCardController>();
		collection.dragCard.viewDeckItemPrefab = slot;
		UIPanelManager tabs = Tabs(go, "Tower", "Magic");
		collection.tabControl = TabStrip(go, tabs);
		collection.listTower = CardList(tabs.panels[0].gameObject, card);
		collection.towerFilter = Filter(tabs.panels[0].gameObject, collection.listTower, CardCategories.Tower);
		collection.listMagic = CardList(tabs.panels[1].gameObject, card);
		collection.magicFilter = Filter(tabs.panels[1].gameObject, collection.listMagic, CardCategories.Magic);
		collection.noCardLabel = Child(go, "NoCardLabel").AddComponent<UILabel>();
		collection.cam = screens.Camera.GetComponent<Camera>();
		collection.infoCardController = screens.InfoCard;
		Message(Child(go, "CloseButton"), go, "Close");
		return panel;
	}

	/// <summary>
	/// "ShopPanel", asleep until shown: ShopPanelController with its tab strip over the "Boosters"
	/// tab (the list of the general and the personal shop's cards, each bought through the trade
	/// dialog) and the "Money" tab (real-money offers, absent: blank), the menu's card popup and
	/// the close button.
	/// </summary>
	private static UIPanelController ShopPanel(MenuScreens screens, GameObject secondary, GameObject card)
	{
		UIPanelController panel = BlankPanel(secondary, "ShopPanel");
		GameObject go = panel.gameObject;
		ShopPanelController shop = go.AddComponent<ShopPanelController>();
		UIPanelManager tabs = Tabs(go, "Boosters", "Money");
		shop.shopTabControl = TabStrip(go, tabs);
		shop.boosters = CardList(tabs.panels[0].gameObject, card);
		shop.infoCardController = screens.InfoCard;
		Message(Child(go, "CloseButton"), go, "Close");
		return panel;
	}

	/// <summary>
	/// A screen's tabs: a panel manager over a panel for each name, the first shown first. The
	/// tabs stay awake, since the screens look their lists up in them as they switch.
	/// </summary>
	private static UIPanelManager Tabs(GameObject screen, params string[] names)
	{
		GameObject go = Child(screen, "Tabs");
		UIPanelManager tabs = go.AddComponent<UIPanelManager>();
		tabs.panels = Array.ConvertAll(names, name => Child(go, name).AddComponent<UIPanelController>());
		return tabs;
	}

	/// <summary>
	/// The tab strip over the tabs: UITabControl with an image checkbox for each tab ("TowerTab"),
	/// a radio group whose checked box shows its tab.
	/// </summary>
	private static UITabControl TabStrip(GameObject screen, UIPanelManager tabs)
	{
		GameObject strip = Child(screen, "TabStrip");
		UITabControl control = strip.AddComponent<UITabControl>();
		control.panelManager = tabs;
		control.tabs = Array.ConvertAll(tabs.panels, panel =>
		{
			GameObject tab = Child(strip, panel.name + "Tab");
			tab.AddComponent<BoxCollider>();
			Child(tab, "Background").AddComponent<UISprite>();
			Child(tab, "Label").AddComponent<UILabel>();
			UIImageCheckbox checkbox = tab.AddComponent<UIImageCheckbox>();
			checkbox.radioButtonRoot = strip.transform;
			checkbox.isChecked = panel == tabs.panels[0];
			return new UITabControl.TabLink { checkbox = checkbox, panelName = panel.name };
		});
		return control;
	}

	/// <summary>
	/// A tab's list of cards: a copy of the card template for each card in the grid's columns of
	/// two, in a clipped window that ListSlide pages a window at a time by its arrows.
	/// </summary>
	private static UIListHelper CardList(GameObject tab, GameObject card)
	{
		GameObject go = Child(tab, "List");
		go.AddComponent<UIPanel>().clipRange = new Vector4(0f, 0f, 660f, 300f);
		UIGrid grid = Child(go, "Grid").AddComponent<UIGrid>();
		grid.arrangement = UIGrid.Arrangement.Vertical;
		grid.maxPerLine = 2;
		grid.cellWidth = 110f;
		grid.cellHeight = 150f;
		UIListHelper list = go.AddComponent<UIListHelper>();
		list.itemPrefab = card;
		list.grid = grid;
		ListSlide slide = go.AddComponent<ListSlide>();
		slide.listHelper = list;
		slide.leftButton = Button(go, "LeftButton").gameObject;
		Message(slide.leftButton, go, "SlideLeft");
		slide.rightButton = Button(go, "RightButton").gameObject;
		Message(slide.rightButton, go, "SlideRight");
		return list;
	}

	/// <summary>
	/// A list's filter, which fills the list with the profile's cards of its kind sorted by rarity,
	/// power or date: the cells "Grid/1".."Grid/3", one a sort, with the arrow it turns for the order.
	/// </summary>
	private static CardFilter Filter(GameObject tab, UIListHelper list, CardCategories category)
	{
		GameObject go = Child(tab, "Filter");
		CardFilter filter = go.AddComponent<CardFilter>();
		filter.list = list;
		filter.sort.Add(category);
		GameObject grid = Child(go, "Grid");
		foreach (CardFilter.TypeFilter type in new[] { CardFilter.TypeFilter.Rarity, CardFilter.TypeFilter.Power, CardFilter.TypeFilter.Chronology })
		{
			filter.filterPanel.Add(type);
			Child(Child(grid, filter.filterPanel.Count.ToString()), "ButtonArrow").AddComponent<UISprite>();
		}
		return filter;
	}

	/// <summary>
	/// A deck's row of slots: the grid the slots are copied into, and beside it the "Light" that
	/// shows while a card is dragged to this deck.
	/// </summary>
	private static UIGrid DeckGrid(GameObject deck, string name)
	{
		GameObject go = Child(deck, name);
		Child(go, "Light").AddComponent<UISlicedSprite>().enabled = false;
		UIGrid grid = Child(go, "Grid").AddComponent<UIGrid>();
		grid.cellWidth = 80f;
		grid.cellHeight = 100f;
		return grid;
	}

	/// <summary>
	/// The card of the card lists (the collection's and the shop's): MediumCardController with its
	/// art, its marks, labels and info and buy buttons (placeholders), the collider its clicks
	/// land on, the drag detector that tells a drag down (to the deck) from one sideways (paging
	/// the list), and the tween container the collection plays as the card is dragged off.
	/// </summary>
	private static GameObject ListCard(GameObject holder)
	{
		GameObject card = Child(holder, "MediumCard");
		card.AddComponent<BoxCollider>();
		card.AddComponent<UITweenContainer>();
		DragDirect drag = card.AddComponent<DragDirect>();
		drag.activeRange = 100f;
		drag.dragDirectArray.Add(new DragDirect.DragDirectArray { directKey = "DOWN", direct = new Vector3(0f, -1f, 0f), angleAction = 90f });
		drag.dragDirectArray.Add(new DragDirect.DragDirectArray { directKey = "LEFT", direct = new Vector3(-1f, 0f, 0f), angleAction = 90f });
		drag.dragDirectArray.Add(new DragDirect.DragDirectArray { directKey = "RIGHT", direct = new Vector3(1f, 0f, 0f), angleAction = 90f });
		MediumCardController medium = card.AddComponent<MediumCardController>();
		medium.cardSprite = AtlasSprite(card, "CardSprite");
		Placeholders(medium);
		return card;
	}

	/// <summary>
	/// A deck slot: ViewDeckItem with its card art, its price field (background, icon, label), the
	/// collider on the slot where its clicks, drags and drops land, and its other sprites
	/// (placeholders).
	/// </summary>
	private static GameObject DeckSlot(GameObject holder)
	{
		GameObject slot = Child(holder, "ViewDeckItem");
		ViewDeckItem item = slot.AddComponent<ViewDeckItem>();
		item.bCollider = slot.AddComponent<BoxCollider>();
		item.mainSprite = AtlasSprite(slot, "MainSprite");
		item.price = Child(slot, "Price").AddComponent<IconTextFieldController>();
		Placeholders(item.price);
		Placeholders(item);
		return slot;
	}
}
