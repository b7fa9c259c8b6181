/*
 * Builds a paged achievement panel with two views: ordinary achievements and level-bound
 * achievements, toggled by the switchAll checkbox. In Awake, Positioning sorts the profile's
 * achievements by SortIndex and instantiates their items into the two grids. InitListing then
 * creates page-indicator dots and tween target positions for the active list, and InitPercentage
 * fills the progress slider with the completed count. Arrow clicks slide the active ListSlide2 and
 * move _currentPage, which ActivateListing and ArrowContr read to highlight the dot and enable the
 * arrows. Each view keeps its page in _currAllPage or _currLevelsPage while hidden, and that page
 * is swapped back into _currentPage on toggle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.model;
using com.fenbenix.td.achieve;

public class AchievesPanelController : MonoBehaviour
{
    //Prefabs
    public GameObject AchieveItemPrefab;
    public GameObject AchieveCirclePagePrefab;
    public GameObject AchieveLevelTitlePrefab;

    //Components
    private SliderPercentageController sliderPercentageController;
    public UIPanelController uiPanelController;

    //Components
    public UIButtonController rightBtn;
    public UIButtonController leftBtn;
    public UIImageCheckbox switchAll;
    public UIImageCheckbox switchLevels;
    public UIGrid allGridPanel;
    public UIGrid levelsGridPanel;
    public ListSlide2 listSlideAll;
    public ListSlide2 listSlideLevels;

    /// <summary>
    /// Two entries per page: the page's own x position and the next page's, both rebuilt by
    /// InitListing.
    /// </summary>
    private ArrayList tweenAllArr;
    private ArrayList tweenLevelsArr;
    TweenPosition allPanelAnim;
    TweenPosition levelsPanelAnim;

    /// <summary>
    /// achieveItemSLs runs parallel to achievesItemList, so entry i is the AchieveSL of item i;
    /// OnStartActivating relies on this when reloading items.
    /// </summary>
    ArrayList achieveItemSLs;
    ArrayList achievesItemList;
    ArrayList levelsAchievesItemList;
    ArrayList listingItemList;
    /// <summary>
    /// AchieveSL of each level item, in creation order, used for the levels progress count.
    /// </summary>
    ArrayList _tempListLevelAchievs;
    List<KeyValuePair<Achieve, int>> _tempLevelAchievs;
    int _currentPage;
    int _currAllPage;
    int _currLevelsPage;
    /// <summary>
    /// Number of pages in the visible list, set by InitListing and read by ArrowContr.
    /// </summary>
    int listCount;

    UISlicedSprite blackPan;

    private void Awake()
    {
        // Subscribed here so that every later activation refreshes paging and completion state.
        uiPanelController.EventStartActivating += OnStartActivating;

        // Must be found before InitPercentage runs, since that method writes straight into it.
        sliderPercentageController = gameObject.GetComponentInChildren<SliderPercentageController>();

        achievesItemList = new ArrayList();
        achieveItemSLs = new ArrayList();
        levelsAchievesItemList = new ArrayList();
        listingItemList = new ArrayList();
        _tempListLevelAchievs = new ArrayList();
        _tempLevelAchievs = new List<KeyValuePair<Achieve, int>>();

        rightBtn.Click += HandleArrowClick;
        leftBtn.Click += HandleArrowClick;
        switchAll.IsCheckedChanged += HandleSwitchAllIsCheckedChanged;

        allPanelAnim = allGridPanel.gameObject.GetComponent<TweenPosition>();
        levelsPanelAnim = levelsGridPanel.gameObject.GetComponent<TweenPosition>();

        // Moves each checkbox's target graphic to the label's x minus the label's scaled width
        // minus 30, keeping its y and z.
        switchAll.gameObject.GetComponent<UIImageCheckboxSettings>().target.transform.localPosition = new Vector3(switchAll.label.transform.localPosition.x - switchAll.label.relativeSize.x*switchAll.label.transform.localScale.x-30, switchAll.gameObject.GetComponent<UIImageCheckboxSettings>().target.transform.localPosition.y, switchAll.gameObject.GetComponent<UIImageCheckboxSettings>().target.transform.localPosition.z);
        switchLevels.gameObject.GetComponent<UIImageCheckboxSettings>().target.transform.localPosition = new Vector3(switchLevels.label.transform.localPosition.x - switchLevels.label.relativeSize.x*switchLevels.label.transform.localScale.x-30, switchLevels.gameObject.GetComponent<UIImageCheckboxSettings>().target.transform.localPosition.y, switchLevels.gameObject.GetComponent<UIImageCheckboxSettings>().target.transform.localPosition.z);

        // Positioning has to run first, because the lists it fills decide the page count; the
        // panel starts in the all view at 10 items per page.
        Positioning();
        InitListing(achievesItemList, 10);

        ArrowContr();
        InitPercentage(achieveItemSLs);

        // Matches tweenLevelsArr entry 0, the first page of the levels grid.
        levelsPanelAnim.gameObject.GetComponent<UITweenContainer>().vector3Tweens[0].to = new Vector3(-16, -16, 0);
    }

    private void HandleSwitchAllIsCheckedChanged(object sender, EventArgs e)
    {
        // Zeroes the time of any iTween still on either grid before the new tween is set up.
        if (allGridPanel.gameObject.GetComponent<iTween>() != null)
            allGridPanel.gameObject.GetComponent<iTween>().time = 0;
        if (levelsGridPanel.gameObject.GetComponent<iTween>() != null)
            levelsGridPanel.gameObject.GetComponent<iTween>().time = 0;
        // Entry (p-1)*2+1 is the second position of page p-1, which equals page p's own position;
        // for p=2 that is index 3, x = -1808. Page 0 has no such entry, so its position is written
        // out directly.
        if (((UIImageCheckbox)sender).isChecked == true)
        {
            if (_currentPage > 0)
            {
                levelsPanelAnim.gameObject.GetComponent<UITweenContainer>().vector3Tweens[0].to = (Vector3)tweenLevelsArr[(_currentPage - 1) * 2 + 1];
            }
            else
            {
                levelsPanelAnim.gameObject.GetComponent<UITweenContainer>().vector3Tweens[0].to = new Vector3(-16, -16, 0);
            }
            levelsPanelAnim.gameObject.GetComponent<UITweenContainer>().Play(true);
            // Stores the levels page, restores the all page, then rebuilds dots and progress for
            // 10 items per page.
            _currLevelsPage = _currentPage;
            _currentPage = _currAllPage;
            InitListing(achievesItemList, 10);
            InitPercentage(achieveItemSLs);
        }
        else
        {
            if (_currentPage > 0)
            {
                allPanelAnim.gameObject.GetComponent<UITweenContainer>().vector3Tweens[0].to = (Vector3)tweenAllArr[(_currentPage - 1) * 2 + 1];
            }
            else
            {
                allPanelAnim.gameObject.GetComponent<UITweenContainer>().vector3Tweens[0].to = new Vector3(-16, 0, 0);
            }
            allPanelAnim.gameObject.GetComponent<UITweenContainer>().Play(true);
            // Mirror of the branch above: the all page is stored and the levels list is paged at 8
            // per page.
            _currAllPage = _currentPage;
            _currentPage = _currLevelsPage;
            InitListing(levelsAchievesItemList, 8);
            InitPercentage(_tempListLevelAchievs);
        }
        ArrowContr();
    }

    private void HandleArrowClick(object sender, EventArgs e)
    {
        ListSlide2 _currListSlide = listSlideAll;
        if (switchAll.isChecked == false)
            _currListSlide = listSlideLevels;

        //right
        if (((UIButtonController)sender).name == "RightButton")
        {
            if (_currListSlide.SlideRight())
                _currentPage++;
        }

        //left
        if (((UIButtonController)sender).name == "LeftButton")
        {
            if (_currListSlide.SlideLeft())
                _currentPage--;
        }
        ActivateListing(_currentPage);
        ArrowContr();
    }

    private void TweenFinished(TweenPosition tween)
    {

    }

    //Extracts all achives at the start and sets them in right order.
    //Then initializes title for each row and sets them in right place.
    private void Positioning()
    {
        _tempLevelAchievs.Clear();
        _tempListLevelAchievs.Clear();

        List<KeyValuePair<Achieve, int>> tempList = new List<KeyValuePair<Achieve, int>>();
        foreach (Achieve current in ProfileManager.Instance.Profile.Achieves.Values)
        {
            // Pairs each achievement with its SortIndex so Compare can order them ascending.
            tempList.Add(new KeyValuePair<Achieve, int>(current, current.Params.SortIndex));
        }

        tempList.Sort(Compare);

        // Normal achievments.
        for (int i=0; i<tempList.Count; i++)
        {
            Achieve achieveTemp = tempList[i].Key;

            // An empty LevelEqualsPrerequisite puts the achievement in the all grid; any other
            // value defers it to the level list.
            if (string.IsNullOrEmpty(achieveTemp.Params.LevelEqualsPrerequisite))
            {
                AchieveItemController item = (Instantiate(AchieveItemPrefab) as GameObject).GetComponentInChildren<AchieveItemController>();
                item.transform.parent = allGridPanel.transform;
                item.transform.localScale = new Vector3(1, 1, 1);
                item.transform.localPosition = new Vector3(0, 0, -5);
                if (item.GetComponent<UIPanel>() != null)
                {
                    Destroy(item.GetComponent<UIPanel>());
                }

                // The first item sets the grid cell: its background scale x plus 52 wide, its
                // background scale y high.
                if (achievesItemList.Count == 0)
                {
                    allGridPanel.cellWidth = (item.bg_inactive.transform.localScale.x + 52);
                    allGridPanel.cellHeight = item.bg_inactive.transform.localScale.y;
                }

                item.InitWithAchievment(achieveTemp, achieveTemp.Completed);
                // The progress string is shown only when the target count is above 1.
                if (achieveTemp.Params.AchieveSL.targetCount > 1)
                {
                    item.StringLevel = achieveTemp.Params.ProgressString;
                }

                achievesItemList.Add(item);
                achieveItemSLs.Add(achieveTemp.Params.AchieveSL);
            }
            else
                _tempLevelAchievs.Add(new KeyValuePair<Achieve, int>(achieveTemp, achieveTemp.Params.SortIndex));
        }
        //Level achievments.

        _tempLevelAchievs.Sort(Compare);
        // Level items are laid out in blocks of 8. Positions below halfItemsInRow take the even
        // sorted entries and the rest take the odd ones. So i=5 maps to (5%4)*2+1 = 3, and
        // consecutive sorted pairs land in matching columns of the two halves.
        int count = _tempLevelAchievs.Count;
        int halfItemsInRow = 4;
        int itemsInRow = 8;
        bool toSetter = true;
        int _count = 0;
        int _tempCount = 0;
        bool MinTitle = false;
        for (int i=0; i<count; i++)
        {
            // Runs once, when i reaches the last block. The half width shrinks to the real
            // remainder, rounded up. For example, count 13 at i 8 gives half (13-8+1)/2 = 3.
            if (i/itemsInRow == count/itemsInRow && toSetter == true)
            {
                halfItemsInRow = (count - i + 1)/2;
                toSetter = false;
            }
            int index = 0;
            if (i % itemsInRow < halfItemsInRow)
            {
                index = (i % itemsInRow) * 2;
            }
            else
            {
                index = (i % itemsInRow) % halfItemsInRow * 2 + 1;
            }
            index += itemsInRow * (i / itemsInRow);
            
            // In a short last block, once its second half begins, 4-halfItemsInRow blank items
            // with their children destroyed are inserted to pad the first half to four cells. With
            // half 3, one blank is added.
            if (toSetter == false &&  i % itemsInRow >= halfItemsInRow && MinTitle == false)
            {
                for (int j = 0; j < 4-halfItemsInRow; j++)
                {
                    AchieveItemController item1 = (Instantiate(AchieveItemPrefab) as GameObject).GetComponentInChildren<AchieveItemController>();
                    item1.transform.parent = levelsGridPanel.transform;
                    item1.transform.localScale = new Vector3(1, 1, 1);
                    item1.transform.localPosition = new Vector3(0, 0, -5);
                    foreach (Transform child in item1.transform)
                    {
                        Destroy(child.gameObject);
                    }
                }
                MinTitle = true;
            }

            AchieveSL temp = _tempLevelAchievs[index].Key.Params.AchieveSL;

            AchieveItemController item2 = (Instantiate(AchieveItemPrefab) as GameObject).GetComponentInChildren<AchieveItemController>();
            item2.transform.parent = levelsGridPanel.transform;
            item2.transform.localScale = new Vector3(1, 1, 1);
            item2.transform.localPosition = new Vector3(0, 0, -5);
            if (item2.GetComponent<UIPanel>() != null)
            {
                Destroy(item2.GetComponent<UIPanel>());
            }

            if (levelsAchievesItemList.Count == 0)
            {
                levelsGridPanel.cellWidth = (item2.bg_inactive.transform.localScale.x + 52);
                // Level grid cells use a fixed height of 130, unlike the all grid.
                levelsGridPanel.cellHeight = 130;
            }

            // The AchieveSL key is used to fetch the profile's Achieve for this item.
            Achieve achieve = ProfileManager.Instance.Profile.Achieves[temp.key];
            item2.InitWithAchievment(achieve, achieve.Completed);


            // width is 4, or (count%8)/2 for the last four items.
            int width = itemsInRow/2;
            if (i >= count - itemsInRow/2)
            {
                int rest = count % itemsInRow;
                width = rest / 2;
            }
            

            // _tempCount counts items since _count last advanced; each time it reaches width,
            // _count steps. Items get their SortIndex as Level text only while _count is odd.
            if (_tempCount == width)
            {
                _tempCount = 0;
                _count++;
            }
            _tempCount++;

            if (_count % 2 != 0)
            {
                item2.Level = achieve.Params.SortIndex.ToString();
            }
            _tempListLevelAchievs.Add(temp);
            levelsAchievesItemList.Add(item2);
        }
    }

    //Disables/Enables pagination buttons in differencet cases

    private void ArrowContr()
    {
        // The hide tween plays only when the arrow was still enabled, so it runs once on entering
        // page 0.
        if (_currentPage == 0)
        {
            if (leftBtn.IsEnabled == true)
                leftBtn.GetComponent<UITweenContainer>().Play(false);
            leftBtn.IsEnabled = false;
        }
        else
        {
            leftBtn.IsEnabled = true;
            leftBtn.IsVisible = true;
            leftBtn.background.color = new Color(1, 1, 1, 1);
        }
        // The right arrow stays enabled while a next page exists. With listCount 3, pages 0 and 1
        // enable it and page 2 disables it.
        if (_currentPage+1 < listCount)
        {
            rightBtn.IsEnabled = true;
            rightBtn.IsVisible = true;
            rightBtn.background.color = new Color(1, 1, 1, 1);
        }
        else
        {
            if (rightBtn.IsEnabled == true)
                rightBtn.GetComponent<UITweenContainer>().Play(false);
            rightBtn.IsEnabled = false;
        }
    }
    //Creates list pagination. Defines how many pages will be in current list.
    //Sets position for each page and receives it for tween animation.
    private void InitListing(ArrayList _currentList, int itemsPerPage)
    {
        // Dots from the previous build are destroyed before new ones are made.
        for (int i = 0; i < listingItemList.Count; i++)
        {
            Destroy(((AchieveCirclePageController)listingItemList[i]).gameObject);
        }
        listingItemList.Clear();

        // Ceiling division: 23 items at 10 per page gives 2, and since 20 < 23 it becomes 3 pages.
        // An empty list gives 0 pages and no dots.
        listCount = _currentList.Count / itemsPerPage;
        if (listCount * itemsPerPage < _currentList.Count)
        {
            listCount++;
        }
        // Dots sit 30 apart, centred on x 0 at y -610; 3 pages put them at -30, 0 and 30.
        int _globalItemSize = (listCount - 1)*30;
        for (int i = 0; i < listCount; i++)
        {
            AchieveCirclePageController item = (Instantiate(AchieveCirclePagePrefab) as GameObject).GetComponent<AchieveCirclePageController>();
            // Dots are parented to the grid's parent's parent, for both lists.
            item.transform.parent = allGridPanel.transform.parent.transform.parent.transform;
            item.transform.localScale = new Vector3(1, 1, 1);
            item.transform.localPosition = new Vector3(0 - _globalItemSize / 2 + i*30, -610, 0);
            listingItemList.Add(item);
        }

        tweenAllArr = new ArrayList(listCount * 2);
        for (int i = 0; i < listCount; i++)
        {
            // Pages are 896 apart with a -16 offset, so page i starts at x = -896i-16; the level
            // positions below use y -16.
            Vector3 first = new Vector3(i * -896-16, 0, 0);
            Vector3 second = new Vector3(i * -896 + -896-16, 0, 0);
            tweenAllArr.Add(first);
            tweenAllArr.Add(second);
        }
        tweenLevelsArr = new ArrayList(listCount * 2);
        for (int i = 0; i < listCount; i++)
        {
            Vector3 first = new Vector3(i * -896-16, -16, 0);
            Vector3 second = new Vector3(i * -896 + -896-16, -16, 0);
            tweenLevelsArr.Add(first);
            tweenLevelsArr.Add(second);
        }
        ActivateListing(_currentPage);
    }

    //Highlights page our player is watching right now
    private void ActivateListing(int count)
    {
        // Every dot is cleared first, so exactly the dot at the page index ends highlighted.
        for (int i = 0; i < listingItemList.Count; i++)
        {
            ((AchieveCirclePageController)listingItemList[i]).Deactivate();
        }

        if (listingItemList.Count > 0)
        {
            ((AchieveCirclePageController)listingItemList[count]).Activate();
        }
    }

    // Sets table loading progress bar
    private void InitPercentage(ArrayList _tempArr)
    {
        // Starts at "0/N" and 0 so an empty list shows 0/0 without dividing. Each completed
        // achievement then raises the count, so 3 of 4 gives 0.75 and "3/4".
        int countAll = _tempArr.Count;
        int countCurr = 0;
        sliderPercentageController.LabelText = countCurr.ToString() + "/" + countAll.ToString();
        sliderPercentageController.ProgressValue = 0;
        for (int i = 0; i < countAll; i++)
        {
            Achieve achieve = ProfileManager.Instance.Profile.Achieves[((AchieveSL)_tempArr[i]).key];
            if (achieve.Completed == true)
            {
                countCurr++;
                sliderPercentageController.ProgressValue = (float)countCurr / (float)countAll;
                sliderPercentageController.LabelText = countCurr.ToString() + "/" + countAll.ToString();
            }
        }
    }

    /// <summary>
    /// Same count as above, for an array of AchieveSL.
    /// </summary>
    private void InitPercentage(AchieveSL[] _tempArr)
    {
        int countAll = _tempArr.Length;
        int countCurr = 0;
        sliderPercentageController.LabelText = countCurr.ToString() + "/" + countAll.ToString();
        sliderPercentageController.ProgressValue = 0;
        for (int i = 0; i < countAll; i++)
        {
            Achieve achieve = ProfileManager.Instance.Profile.Achieves[_tempArr[i].key];
            if (achieve.Completed == true)
            {
                countCurr++;
                sliderPercentageController.ProgressValue = (float)countCurr / (float)countAll;
                sliderPercentageController.LabelText = countCurr.ToString() + "/" + countAll.ToString();
            }
        }
    }

    /// <summary>
    /// Ascending SortIndex; List.Sort is not stable, so equal indices have no fixed order.
    /// </summary>
    private static int Compare(KeyValuePair<Achieve, int> a, KeyValuePair<Achieve, int> b)
    {
        return a.Key.Params.SortIndex.CompareTo(b.Key.Params.SortIndex);
    }

    /// <summary>
    /// Rebuilds dots and progress for the visible view at its current page, then reloads the
    /// completion state and progress string of each all-view item by parallel index.
    /// </summary>
    private void OnStartActivating(object sender, EventArgs e)
    {
        if(switchAll.isChecked == true)
        {
            InitListing(achievesItemList, 10);
            InitPercentage(achieveItemSLs);
        }
        else
        {
            InitListing(levelsAchievesItemList, 8);
            InitPercentage(_tempListLevelAchievs);
        }
        int length = achieveItemSLs.Count;
        for (int i = 0; i < length; i++)
        {
            Achieve achieve = ProfileManager.Instance.Profile.Achieves[((AchieveSL)achieveItemSLs[i]).key];
            if (achievesItemList.Count > 0)
            {
                ((AchieveItemController)achievesItemList[i]).Reload(achieve.Completed);
                if (achieve.Params.AchieveSL.targetCount > 1)
                {
                    ((AchieveItemController)achievesItemList[i]).StringLevel = achieve.Params.ProgressString;
                }
            }
        }
    }
}
