/*
 * Builds and refreshes the deck slots shown in the tower and magic grids from the player profile.
 * Awake creates one slot per deck card, plus one more while a deck is below its cap. AddSlots
 * instantiates numbered ViewDeckItem objects, resizes the grid background and raises
 * changeItemsInDeck. UpdateDeck runs at Start and whenever an item raises needUpdateDeck; it grows
 * the slot lists when a profile deck grows and sets each item's card and state. hashCardsLists
 * holds the slots of both categories, which are numbered from zero per category.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DeckPanelViewController : MonoBehaviour
{
	public enum DeckPanels
	{
		NONE,	
		TOWER, 
		MAGIC
	}

	public event EventHandler changeItemsInDeck;

	public GameObject ViewCardItemPref;

	public UIGrid	towerDeckPanel;		// грид для колоды башен
	public UIGrid	magicDeckPanel;		// грид для колоды магии

	DeckPanels		_currentPanel;    

	public List<ViewDeckItem> hashCardsLists;

	int _towerSlotCount;    // количество ячеек колоды для башен
	int _magicSlotCount;    // количество ячеек колоды для магии

	int allTowerCount = 7;
	int allMagicCount = 3;

    
	void Awake()
	{
		hashCardsLists = new List<ViewDeckItem>();
		_currentPanel = DeckPanels.NONE;
		// Example: a tower deck of 4 cards gives 5 slots, while one of 7 (the cap in
		// allTowerCount) gives 7.
		int count = ProfileManager.Instance.Profile.TowerDeck.Count;
		if(count < allTowerCount)
		{
			count ++;	//If the deck is not full, one more slot is added
		}
		AddSlots(CardCategories.Tower, count);
		count = ProfileManager.Instance.Profile.MagicDeck.Count;
		if(count < allMagicCount)
		{
			count ++;	//If the deck is not full, one more slot is added
		}
		AddSlots(CardCategories.Magic, count);   
	}

	private void AddSlots(CardCategories category, int count)	
    {
        int slotCount = category == CardCategories.Tower ? _towerSlotCount : _magicSlotCount;
		string prefName = category == CardCategories.Tower ? "DeckTower_" : "DeckMagic_";
        UIGrid grid = category == CardCategories.Tower ? towerDeckPanel : magicDeckPanel;

        // New indices continue after the slots already made for the category. With 5 tower slots
        // and count 1, a single item named DeckTower_5 with index 5 is created.
        for (int i = slotCount; i < slotCount + count; i++)
		{
            ViewDeckItem item = ((GameObject)GameObject.Instantiate(ViewCardItemPref)).GetComponent<ViewDeckItem>();
			item.gameObject.name	= prefName + i;
            item.index				= i;
			item.needUpdateDeck		+= CallEventUpdateDeck;
			item.cardCategory		= category;
			item.cardItem			= null;

			hashCardsLists.Add(item);
			item.transform.parent	= grid.transform;
			item.transform.localScale = new Vector3(1, 1, 1);
			item.transform.localPosition = new Vector3(0, 0, 0);
		}
        
		grid.repositionNow = true;
        // Example: 7 children with maxPerLine 4 give 1.75, which rounds up to 2 rows, so the
        // background gets a width of two cells. A maxPerLine of 0 is treated as 1.
        float part = (float)grid.transform.childCount / (float)(grid.maxPerLine == 0 ? 1 : grid.maxPerLine);

        int rows = Mathf.CeilToInt(part);
        float w = grid.cellWidth * rows;
		RubberDeckBackground rdb = grid.GetComponent<RubberDeckBackground>();
        if (rdb != null)
        {
            rdb.ResetRubberSprite(new Vector2(w, grid.cellHeight));
        }

        // The counter is raised only after the loop, because the loop bounds use the old value.
        if (category == CardCategories.Tower)
            _towerSlotCount += count;
        else
            _magicSlotCount += count;

        GetComponent<EqualizationStruct>().ResetupPosition();

		if (changeItemsInDeck != null)
		{
			changeItemsInDeck(null, null);
		}
	}

    void Start()
    {
        UpdateDeck();
    }

	public void LightOnInDeck(CardCategories cc, bool on)
	{
		foreach (ViewDeckItem item in hashCardsLists)
		{
			if (item.GetState()==ViewDeckItem.ViewState.VS_Normal ||
				item.GetState()==ViewDeckItem.ViewState.VS_Empty)
			{
				if (item.cardCategory == cc)
					item.LightOn(on);
			}
		}
    }

    public void UpdateDeck()
    {
        int count = ProfileManager.Instance.Profile.TowerDeck.Count;

		if (count < allTowerCount)
		{
			count++;
		}

        // Slots are only ever added here, never removed, so a deck that shrinks keeps its extra
        // slots.
        if (count > _towerSlotCount)
            AddSlots(CardCategories.Tower, count - _towerSlotCount);

        count = ProfileManager.Instance.Profile.MagicDeck.Count;

		if (count < allMagicCount)
		{
			count++;
		}

        if (count > _magicSlotCount)
            AddSlots(CardCategories.Magic, count - _magicSlotCount);

        foreach (ViewDeckItem item in hashCardsLists)
        {
            // A slot the profile returns is shown with its card, or as empty. Otherwise the slot
            // is locked, and offered for purchase when its talent has a status above zero.
            DeckSlot ds = ProfileManager.Instance.Profile.GetDeckSlot(item.cardCategory, item.index);
			if (ds != null)
			{
				item.SetCard(ds.Card);
				if (ds.Card != null)
				{
					item.SetState(ViewDeckItem.ViewState.VS_Normal);
				}
				else
				{
					item.SetState(ViewDeckItem.ViewState.VS_Empty);
				}
			}
			else
			{
				Talent tal = ProfileManager.Instance.Profile.GetTalentForDeckSlot(item.cardCategory, item.index);
				if (tal!=null && tal.Status > 0)
				{
					item.SetState(ViewDeckItem.ViewState.VS_LockCanBuy);
				}
				else
				{
					item.SetState(ViewDeckItem.ViewState.VS_Lock);
				}
			}
        }		
    }


    // Free spot in the deck, does it?
	public bool IsTypeFree(CardCategories targetCategory)
	{
		// Returns false as soon as any slot of the category is in the normal state, so true means
		// no slot of that category shows a card.
		foreach (ViewDeckItem item in hashCardsLists)
		{
			if (item.GetState()==ViewDeckItem.ViewState.VS_Normal)
				if (item.cardCategory == targetCategory)
					return false;
		}
		return true;
	}

	public void CallEventUpdateDeck(object sender, EventArgs ar)
	{
		UpdateDeck();
	}


	/** Получить объект ViewDeckItem по его индексу (на самом деле нужен потому что есть глюк NGUI который ломает индексацию расположения карт в гридах) **/
	public ViewDeckItem GetViewDeckByIndex(int i)
	{
		// Indices restart at zero for each category, so i can match both a tower slot and a magic
		// slot. The first match in list order is returned, or null when nothing matches.
		foreach (ViewDeckItem item in hashCardsLists)
		{
			if (item.index == i)
				return item;
		}
		return null;
	}




	/** Сообщаем что мы открыли монополию на панельку в которой осуществлятеся выбор колоды **/
	public void SetSelectedPanels(DeckPanels dp)
	{
        // A repeated call with the panel already selected returns early.
        if (_currentPanel != dp)
           _currentPanel = dp;
        else
            return;

		switch (dp)
		{
			case DeckPanels.TOWER:
				break;

			case DeckPanels.MAGIC:
				break;
		}
	}

    public void LightOnCurrentDeckPanel(bool b)
    {
        // Toggles the sprite on the child named Light under the grid's parent. With NONE selected,
        // nothing changes.
        switch (_currentPanel)
        {
            case DeckPanels.TOWER:
                towerDeckPanel.transform.parent.FindChild("Light").GetComponent<UISlicedSprite>().enabled = b;	//	выделяем что этна панели можно выбириать карты
                break;

            case DeckPanels.MAGIC:
                magicDeckPanel.transform.parent.FindChild("Light").GetComponent<UISlicedSprite>().enabled = b;	//	выделяем что этна панели можно выбириать карты
                break;
        }

    }
}
