/*
 * Shows a grid of cards from the profile collection, lets the player tick up to a set number of
 * them, and raises pressOK when the choice is confirmed. A caller starts it through one of the
 * StartSelector methods. These set the max-level flags, build the card array from the category
 * list and exclusions, fill the list, and re-sort it through the attached CardFilter, whose
 * getCards is wired in Awake to return that same array. Each row is bound in
 * HandleListUpdatingItem, which restores ticks from selectedArray and a preselected id list. Tick
 * changes go through HandleControllerIsCheckedChanged, which enforces the limit. selectedArray
 * holds the current choice for whoever handles pressOK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;

public class CardSelector : MonoBehaviour
{
    public UIListHelper listSelector;
	public UILabel noCards;
	public ListSlide listSlide;
	public CardFilter cardFilter;
	/// <summary>
	/// Holds the selected cards in the order they were ticked. The last entry is the one unticked
	/// when the limit is reached.
	/// </summary>
	public List<Card> selectedArray = new List<Card>();

    public event EventHandler pressOK;

	/// <summary>
	/// These three flags set how max-level cards behave. The Evol and Fuse flags decide which cards
	/// get the max sprite, and enabledTouchMax decides whether such a card can still be ticked.
	/// </summary>
	private bool enabledTouchMaxEvol;
    private bool enabledTouchMaxFuse;
    private bool enabledTouchMax;
	
    private int maxSelected;
    private InfoCardController infoCardController;
    /// <summary>
    /// Holds ids to pre-tick. Entries are removed from this same list instance, which the caller
    /// passed in, as their rows are bound.
    /// </summary>
    private List<string> _checkedList;
    private Card[] _array = null;
	
	
    private void Awake()
    {
        // The info popup is looked up as an InfoCardPrefab child of the GUICamera object. If that
        // child is absent, the field stays null.
        if(infoCardController == null)
        {
            GameObject guiCamera = GameObject.Find("GUICamera");

            Transform in3DPrefabTransform = guiCamera.transform.FindChild("InfoCardPrefab");
            if(in3DPrefabTransform != null)
            {
                infoCardController = in3DPrefabTransform.GetComponent<InfoCardController>();
            }
        }

		// Makes CardFilter sort this selector's array instead of the whole collection. Before any
		// Start call, it returns an empty array.
		cardFilter.getCards = () => _array == null ? new Card[0] : _array;

        if (listSelector != null)
        {
            listSelector.UpdatingItem += HandleListUpdatingItem;
			listSelector.namePrefix = "ForgeCard";
        }
    }

	private void Start()
	{
	}

    /// <summary>
    /// Evolve mode: cards at max evolution get the max sprite and cannot be ticked.
    /// </summary>
    public int StartSelectorByKeyWithExceptionForEvolve(int numSelect, List<CardCategories> sort, List<string> exceptionID, List<string> checkedList)
    {
        enabledTouchMaxFuse = false;
        enabledTouchMaxEvol = true;
        enabledTouchMax = false;
        return StartSelectorWithException(numSelect, sort, exceptionID, checkedList);
    }

    /// <summary>
    /// Fuse-target mode: cards at max fuse get the max sprite and cannot be ticked.
    /// </summary>
    public int StartSelectorByKeyWithExceptionForFuseTarget(int numSelect, List<CardCategories> sort, List<string> exceptionID, List<string> checkedList)
    {
        enabledTouchMaxFuse = true;
        enabledTouchMaxEvol = false;
        enabledTouchMax = false;
        return StartSelectorWithException(numSelect, sort, exceptionID, checkedList);
    }
    /// <summary>
    /// Fuse mode: cards at max fuse get the max sprite but can still be ticked.
    /// </summary>
    public int StartSelectorByKeyWithExceptionForFuse(int numSelect, List<CardCategories> sort, List<string> exceptionID, List<string> checkedList)
    {
        enabledTouchMaxFuse = true;
        enabledTouchMaxEvol = false;
        enabledTouchMax = true;
        return StartSelectorWithException(numSelect, sort, exceptionID, checkedList);
    }
    /// <summary>
    /// Converts the categories to their names, because StartSelectorByKey matches on
    /// Category.ToString().
    /// </summary>
    public int StartSelectorWithException(int numSelect, List<CardCategories> sort, List<string> exceptionID, List<string> checkedList)
    {
        List<string> ret = new List<string>();
        foreach (CardCategories cardCategories in sort)
        {
            ret.Add(cardCategories.ToString());
        }
        return StartSelectorByKey(numSelect, ret, exceptionID, checkedList);
    }

    /// <summary>
    /// Returns the number of cards offered after exclusions; when that is 0, the noCards label is
    /// shown. If listSelector is null, no array is built and 0 is returned.
    /// </summary>
    public int StartSelectorByKey(int numSelect, List<string> sort, List<string> exceptionID, List<string> checkedList)
    {
        maxSelected = numSelect;
        int retCount = 0;
		// Clearing here drops any earlier selection, so pre-ticks come only from checkedList.
		selectedArray.Clear();
        if (listSelector != null)
        {
            if (exceptionID != null)
            {
				_array = ProfileManager.Instance.Profile.CurrentCollection.Values
					.Where(ci => sort.Contains(ci.Params.Category.ToString()) && !exceptionID.Contains(ci.Id))
					.ToArray();
            }
            else
            {
				_array = ProfileManager.Instance.Profile.CurrentCollection.Values
					.Where(ci => sort.Contains(ci.Params.Category.ToString()))
					.ToArray();
            };
		
			_checkedList = checkedList;
			
			listSelector.UpdateItems(_array);
			
			retCount = _array.Count();
			
			if (_array.Length == 0)
			{
				noCards.enabled = true;
			}
			else
			{
				noCards.enabled = false;
			}
		}
		
		if (listSlide != null)
		{
			listSlide.UpdateSlide();
			listSlide.ResetPosition();
		}
		
		// Re-sorts with the last-used filter key, which refills the list in that order.
		cardFilter.UpdateList();
		
		return retCount;
    }

    /// <summary>
    /// Forwards a swipe on a card to the list slide: LEFT drags by +10 on x and RIGHT drags by -10.
    /// </summary>
    private void DragCard(object sender, EventArgs ar)
    {
        DragDirect dragDirect = (DragDirect) sender;
            if (dragDirect.KEY_DIRECT.Equals("LEFT"))
            {
                Vector2 val = new Vector2(10, 0);
				listSlide.Drag(val);
            }
            else if (dragDirect.KEY_DIRECT.Equals("RIGHT"))
            {
                Vector2 val = new Vector2(-10, 0);
				listSlide.Drag(val);
            }
    }
	
	//--- Кнопки ---

    public void PressOK()
    {
        if (pressOK != null)
        {
            // Handlers receive a null sender and null args; the chosen cards are in selectedArray.
            pressOK(null, null);
        }
    }

    public void PressCancel()
    {
        // Hides the selector by moving it far above the view, without clearing selectedArray.
        transform.localPosition = new Vector3(0, 6000.0f, 0);
    }

    private void HandleControllerInfoClick(object sender, EventArgs e)
    {
        MediumCardController mediumCardController = sender as MediumCardController;
        infoCardController.Show(mediumCardController.Card, 
        InfoCardController.InfoCardModes.InfoMode, 
        mediumCardController.borderSprite.transform);
    }

    /// <summary>
    /// Runs for every list row, new or reused. Handlers are attached only for a new row, so reused
    /// rows do not subscribe twice.
    /// </summary>
    private void HandleListUpdatingItem(object sender, UIListHelper.UpdateItemArgs e)
    {
        MediumCardController mediumCardController = e.Item.GetComponent<MediumCardController>();
        if (e.IsNew)
        {
            mediumCardController.InfoClick += HandleControllerInfoClick;
			mediumCardController.checkOnClick = true;
			
			mediumCardController.LockVisible = false;
			mediumCardController.useTick = true;
			
			
			DragDirect dragDirect = mediumCardController.gameObject.GetComponent<DragDirect>();
			// Removing before adding leaves exactly one DragCard subscription, even if the
			// component was already wired.
			dragDirect.DragCompleted -= DragCard;
			dragDirect.DragCompleted += DragCard;
        }
        
        Card card = e.Content as Card;
		mediumCardController.Card = card;
		
		// A max-level card for the current mode gets the max sprite and is tickable only when
		// enabledTouchMax is set; every other card is tickable. Here && binds tighter than ||.
		if (enabledTouchMaxEvol && card.Params.IsMaxEvol || enabledTouchMaxFuse && card.Params.IsMaxFuse)
        {
			mediumCardController.IsSetMaxSprite = true;
			mediumCardController.checkOnClick = enabledTouchMax;
        }
        else
        {
			mediumCardController.IsSetMaxSprite = false;
			mediumCardController.checkOnClick = true;
        }

        if (_checkedList != null)
        {
            if (_checkedList.Count > 0)
            {
                // A preselected id moves into selectedArray once. Removing it from _checkedList
                // stops it from being re-added when its row is bound again after the player
                // unticks it.
                if (_checkedList.Contains(card.Id))
                {
                    if (!selectedArray.Contains(card))
                    {
                        selectedArray.Add(card);
                        _checkedList.Remove(card.Id);
                    }
                }
            }
        }

        // The handler is detached while IsChecked is restored from selectedArray, so any change
        // event this raises is not handled as a player tick. It is then attached again.
        mediumCardController.IsCheckedChanged -= HandleControllerIsCheckedChanged;

        if (selectedArray.Contains(card))
        {
            mediumCardController.IsChecked = true;
            // A ticked card does not show the max sprite.
            mediumCardController.IsSetMaxSprite = false;
        }
        else
        {
            mediumCardController.IsChecked = false;
        }

        mediumCardController.IsCheckedChanged += HandleControllerIsCheckedChanged;
    }

    //--- Тач ---
    private void HandleControllerIsCheckedChanged(object sender, EventArgs e)
    {
        // On a tick, this applies the duplicate-copy rule and the limit before adding the card. On
        // an untick, it restores the max sprite if the mode calls for it and removes the card.
        MediumCardController controller = sender as MediumCardController;
        if (controller.IsChecked)
        {
            // Applies only to cards whose lastIsPermanent is set, when more than one card may be
            // chosen and some are already chosen.
            if (controller.Card.Params.CardSL.lastIsPermanent && maxSelected > 1 && selectedArray.Count > 0)
            {
                /** Разрешить несколько карт, если первый слот одинаковый, а второй доумолчался
                  * Даже если первый уже убрали до этого.
                  * Соответсвенно лишняя карта должна быть убрана
                  */
                
                var checkedSameCards = selectedArray.Where(c => c.Key == controller.Card.Key && c != controller.Card).ToArray();

                if (checkedSameCards.Length > 0)
                {
                    // Looks for one more copy in the collection that is neither this card nor an
                    // already selected copy. If none exists, the last selected copy is unticked.
                    var left = ProfileManager.Instance.Profile.CurrentCollection.Values
                        .Where(ci => ci.Key == controller.Card.Key && ci != controller.Card && checkedSameCards.All(c1 => c1 != ci))
                        .FirstOrDefault();

                    if (left == null)
                    {
                        var card = checkedSameCards.Last();
                        int count = listSelector.grid.transform.childCount;
                        // Searches the grid's children for the row bound to that card, unticks it,
                        // and sets its max sprite to match the current mode.
                        for (int i = 0; i < count; i++)
                        {
                            MediumCardController controller1 =
                                listSelector.grid.transform.GetChild(i).GetComponent<MediumCardController>();
                            if (controller1.Card == card)
                            {
                                controller1.IsChecked = false;
                                if (enabledTouchMaxEvol && controller1.Card.Params.IsMaxEvol 
                                    || enabledTouchMaxFuse && controller1.Card.Params.IsMaxFuse)
                                {
                                    controller1.IsSetMaxSprite = true;
                                }
                                else
                                {
                                    controller1.IsSetMaxSprite = false;
                                }
                                
                                break;
                            }
                        }
                    }

                }
            }
            
            // At the limit, the last ticked card's row is unticked before the new card is added.
            // For example, with maxSelected 1 and A selected, ticking B unticks A's row and then
            // adds B.
            if (selectedArray.Count >= maxSelected && selectedArray.Count > 0)
            {
                Card card = selectedArray.Last();
                int count = listSelector.grid.transform.childCount;
                for (int i = 0; i < count; i++)
                {
                    MediumCardController controller1 =
                        listSelector.grid.transform.GetChild(i).GetComponent<MediumCardController>();
                    if (controller1.Card == card)
                    {
                        controller1.IsChecked = false;
                        if (enabledTouchMaxEvol && controller1.Card.Params.IsMaxEvol 
                            || enabledTouchMaxFuse && controller1.Card.Params.IsMaxFuse)
                        {
                            controller1.IsSetMaxSprite = true;
                        }
                        else
                        {
                            controller1.IsSetMaxSprite = false;
                        }
                        
                        break;
                    }
                }
            }

            selectedArray.Add(controller.Card);
        }
        else
        {
            if (enabledTouchMaxEvol && controller.Card.Params.IsMaxEvol 
                || enabledTouchMaxFuse && controller.Card.Params.IsMaxFuse)
            {
                controller.IsSetMaxSprite = true;
            }
            else
            {
                controller.IsSetMaxSprite = false;
            }
            selectedArray.Remove(controller.Card);
        }

        // Notifies the tutorial of every tick and untick, passing the row object's name.
        TutorialManager.Instance.OnTrigger(TutorialTrigger.SelectCard, controller.name);
    }
}
