/*
 * Drives an encyclopedia screen with three tabs: enemies, cards and story (heroes plus comics).
 * Awake creates one shared info card. Start fills the grids from ResourceManager, then hooks the
 * tab-change and panel-activation events. EventStartActivating locks or unlocks every item against
 * the player profile. SwitchTab re-selects the remembered entry for the visible tab. Item names
 * have the form "index/key", and the tap handlers recover the key from the text after the slash.
 * The activeComicsInfo flag tracks whether the comics panel is shown, so its open and close tweens
 * play only on a real change.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.resource;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PanelEncyclopediaController : MonoBehaviour {
    public UIGrid enemyGrid;
    public UIGrid cardGrid;
    public UIGrid storyGrid;
    public GameObject infoCardPrefab;
    public Transform infoCardPos;

    /// <summary>
    /// Single info card instance, created in Awake and parented to infoCardPos. Every tap handler
    /// reuses it for its Show, ShowCreep, ShowHero or Hide call.
    /// </summary>
    private InfoCardController _infoCardController;

    public GameObject ItemEncyclopedia;
    public GameObject ItemEncyclopediaHero;
    public GameObject ItemEncyclopediaComics;

    public int BASE_SIZE_PANELGRID;
    public int BASE_SIZE_CARDHEIGHT;
    public int BASE_SIZE_CARDWIDHT;

    public UITabControl tabControl;

    public GameObject comicsInfo;

    //Параметры EncyclopediaStorySL
    EncyclopediaStorySL storySL;
    /// <summary>
    /// Set by TapElementStoryComics and read by StartComics, so a comics item must have been tapped
    /// before StartComics runs.
    /// </summary>
    ComicsData lastSelectedComicsData;


    //Ключи для показа
    private GameEntitySL firstKey;
    private string secondKey;

    private Hero thirdKey;

    private CardsSL cardsSL;

    /// <summary>
    /// When true, the unlock checks in EventStartActivating pass for every item regardless of the
    /// profile.
    /// </summary>
    public bool openAllItems;

    void Awake()
    {
        // Done in Awake so the info card exists before Start or any tap handler calls into it.
        _infoCardController = ((GameObject) Instantiate(infoCardPrefab)).GetComponent<InfoCardController>();
        
        _infoCardController.transform.parent = infoCardPos;
        _infoCardController.transform.localScale = Vector3.one;
        _infoCardController.transform.localPosition = Vector3.zero;
    }

    void Start()
    {
        storySL = ResourceManager.Instance.EncyclopediaStory;
        cardsSL = ResourceManager.Instance.Cards;

        ArrangeGUI();

        // Starts shown to match activeComicsInfo starting as true; the first hero tap or tab
        // switch then hides it with its tween.
        comicsInfo.SetActiveRecursively(true);
     
//обработчик запуска таб контролла
        if (tabControl != null)
        {
            tabControl.panelManager.CurrentPanelChanged += SwitchTab;
        }

        //обработчик запуска панели
        UIPanelController puc = gameObject.GetComponent<UIPanelController>();
        if (puc != null)
        {
            puc.EventStartActivating += EventStartActivating;
        }


        //заполняем врагов
        enemyGrid.sorted = false;
        // Creeps are laid out in insertion order; setFirst makes the first named creep firstKey
        // and pre-checked.
        CreateGrid(enemyGrid, ResourceManager.Instance.CardResources.Values.Where(cr => cr.CardSL.category == CardCategories.Creeps && cr.CardSL.inEncyclopedia).Select(cr => cr.EntitySL).ToArray(), true, false, false);


        //заполняем карточки
        cardGrid.sorted = false;// Не сортит
        // Only the tower pass sets secondKey. The enchant and magic passes still pre-check their
        // own first item, because setFirstKey is true whenever cardSort is passed true here. All
        // three passes sort by the card index from cardsSL.
        CreateGrid(cardGrid, ResourceManager.Instance.CardResources.Values.Where(cr => cr.CardSL.category == CardCategories.Tower && cr.CardSL.inEncyclopedia).Select(cr => cr.EntitySL).ToArray(), false, true, true);
        CreateGrid(cardGrid, ResourceManager.Instance.CardResources.Values.Where(cr => cr.CardSL.category == CardCategories.Enchant && cr.CardSL.inEncyclopedia).Select(cr => cr.EntitySL).ToArray(), false, false, true);
        CreateGrid(cardGrid, ResourceManager.Instance.CardResources.Values.Where(cr => cr.CardSL.category == CardCategories.Magic && cr.CardSL.inEncyclopedia).Select(cr => cr.EntitySL).ToArray(), false, false, true);
        

        //заполняем истории
        CreateStoryGrid();

        // Shows the default creep before EventStartActivating runs; at that point firstKey is set
        // only if at least one creep has a non-empty name.
        if (firstKey != null)
        {
            TapElement(firstKey);
        }

        // Set by StartComics before leaving; on return the story tab (index 2) opens first and the
        // flag is cleared so later visits use the default tab.
        if (LevelManager.Instance.SavePanelState == "EncyclopediaPanel")
        {
            tabControl.panelManager.initPanelIndex = 2;
            LevelManager.Instance.SavePanelState = "None";
        }
        // Passing a null sender applies the lock states without triggering SwitchTab.
        EventStartActivating(null, null);
    }

    private void ArrangeGUI()
    {
    }


    /// <summary>
    /// Adds one ItemEncyclopedia per entity with a non-empty name to the grid. With setFirst or
    /// setSecond, the first such item gets startsChecked and may fill firstKey or secondKey; only
    /// unset keys are filled. With cardSort the name prefix is the matching card's index from
    /// cardsSL, or 0 when none matches. Without it the prefix is based on the grid's current child
    /// count.
    /// </summary>
    private void CreateGrid(UIGrid grid, GameEntitySL[] gameEntities, bool setFirst, bool setSecond,bool cardSort)
    {
        bool setFirstKey = false;
        if (setFirst || setSecond)
        {
            setFirstKey = true;
        }

        foreach (GameEntitySL ge in gameEntities)
        {
            if (string.IsNullOrEmpty(ge.name))
            {
                continue;
            }
            GameObject item = Instantiate(ItemEncyclopedia) as GameObject;

            item.transform.parent = grid.transform;
            ItemEncyclopediaData ied = item.GetComponent<ItemEncyclopediaData>();
            ied.gameEntitySL = ge;
            
            if(ied.iconLock!=null)
                ied.iconLock.enabled = false;

            UICheckbox item_checkBox = item.GetComponent<UICheckbox>();
            item_checkBox.isChecked = false;

            // Cleared right after the first use, so only one item per call is pre-checked.
            if (setFirstKey)
            {
                item_checkBox.startsChecked = true;
                setFirstKey = false;

                if (firstKey == null && setFirst)
                {
                    firstKey = ge;
                }
                if (secondKey == null && setSecond)
                {
                    secondKey = ge.name;
                }
            }
            // All items in a grid share it as radio root, so checking one unchecks the others.
            item_checkBox.radioButtonRoot = grid.transform;
            UIDragPanelContents drag_object = item.GetComponent<UIDragPanelContents>();
            drag_object.draggablePanel = grid.transform.parent.GetComponent<UIDraggablePanel>();

            IconTextFieldController iconText = item.transform.FindChild("IconTextField").gameObject.GetComponent<IconTextFieldController>();
           
            UIButtonMessage ie_ButtonMessage = item.GetComponent<UIButtonMessage>();
            ie_ButtonMessage.target = gameObject;

            if (cardSort)
            {
                int index = 0;

                foreach (CardSL card in cardsSL.items)
                {
                    if (card.key.ToString() == ge.name)
                    {
                        index = card.index;
                        break;
                    }
                }
                item.name = string.Format("{0}/{1}", index, ge.name);
            }

            else
            item.name = string.Format("{0}/{1}", grid.transform.childCount + 1, ge.name);
            // The character sprite must be named as the lowercased entity name.
            iconText.transform.FindChild("IconCharacter").GetComponent<UISprite>().spriteName = string.Format("{0}", ge.name.ToLower());

            item.transform.localScale = new Vector3(1,1,1);
            item.transform.localPosition = new Vector3(0, 0, -6);
        }
        grid.repositionNow = true;
    }


    /// <summary>
    /// Builds the story tab. Heroes go under child 0 and comics under child 1 of storyGrid;
    /// EventStartActivating and SwitchTab rely on this order. thirdKey becomes the first hero in
    /// storySL.hero.
    /// </summary>
    private void CreateStoryGrid()
    {
            foreach (Hero hero in storySL.hero)
            {

                GameObject item = Instantiate(ItemEncyclopediaHero) as GameObject;
                item.transform.parent = storyGrid.transform.GetChild(0);
                ItemEncyclopediaData ied = item.GetComponent<ItemEncyclopediaData>();
                ied.hero = hero;

                UICheckbox item_checkBox = item.GetComponent<UICheckbox>();
                item_checkBox.radioButtonRoot = storyGrid.transform;

                UIButtonMessage ie_ButtonMessage = item.GetComponent<UIButtonMessage>();
                ie_ButtonMessage.target = gameObject;

                item.name = string.Format("{0}/{1}", storyGrid.transform.GetChild(0).childCount + 1, hero.name);

                

                if (thirdKey == null)
                {
                    thirdKey = hero;

                }

                item.transform.FindChild("HeroIcon").GetComponent<UISprite>().spriteName = string.Format("{0}", hero.name);

                item.transform.localScale = new Vector3(1,1,1);
                item.transform.localPosition = new Vector3(0, 0, -6);
            }
            UIGrid grid = storyGrid.transform.GetChild(0).GetComponent<UIGrid>();
            // Sizes the hero block as rows of three: 7 heroes gives 7 / 3 = 2.33, rounded up to 3
            // rows, so storyGrid.cellHeight = 3 × the hero grid's cellHeight. This pushes the
            // comics block below.
            float x = grid.transform.childCount / 3.0f;
            storyGrid.cellHeight = Mathf.CeilToInt(x) * grid.cellHeight;
            grid.repositionNow = true;
            storyGrid.repositionNow = true;

            foreach (ComicsData comicsSL in storySL.comics)
            {

                GameObject item = Instantiate(ItemEncyclopediaComics) as GameObject;
                item.transform.parent = storyGrid.transform.GetChild(1);
                ItemEncyclopediaData ied = item.GetComponent<ItemEncyclopediaData>();
                ied.comData = comicsSL;

                UICheckbox item_checkBox = item.GetComponent<UICheckbox>();
                item_checkBox.radioButtonRoot = storyGrid.transform;

                UIButtonMessage ie_ButtonMessage = item.GetComponent<UIButtonMessage>();
                ie_ButtonMessage.target = gameObject;

                // Comics names carry no "index/" prefix, so TapElementStoryComics(GameObject) uses
                // the name as-is and it must match a ComicsData name.
                item.name = comicsSL.name;

                item.transform.FindChild("Icon").GetComponent<UISprite>().spriteName = string.Format("{0}", comicsSL.name);
                item.transform.FindChild("Label").GetComponent<UILabel>().text = Localization.instance.Get(comicsSL.title);

                item.transform.localScale = new Vector3(1, 1, 1);
                item.transform.localPosition = new Vector3(0, 0, -6);
            }
            storyGrid.transform.GetChild(1).GetComponent<UIGrid>().repositionNow = true;
    }

    /// <summary>
    /// Для активации кнопок. Если хототь доступности кнопки должны стать активными.
    /// </summary>
    private void EventStartActivating(object sender, EventArgs ar)
    {
        for (int i = 0, size = enemyGrid.transform.childCount; i < size; i++)
        {
            Transform item = enemyGrid.transform.GetChild(i);
            ItemEncyclopediaData ied = item.GetComponent<ItemEncyclopediaData>();


            if (ied.gameEntitySL.unlock_prerequisite.Confirm(ProfileManager.Instance.Profile)||openAllItems == true)
            {
                if (ied.bm != null)
                    ied.bm.enabled = true;
                if (ied.check != null)
                    ied.check.enabled = true;
                if (ied.iconCharacter != null)
                {
                    ied.iconCharacter.enabled = true;
                }
                if (ied.iconLock != null)
                    ied.iconLock.enabled = false;

            }
            else
            {
                if (ied.bm != null)
                    ied.bm.enabled = false;
                if (ied.check != null)
                    ied.check.enabled = false;
                if (ied.iconCharacter != null)
                    ied.iconCharacter.enabled = false;
                if (ied.iconLock != null)
                    ied.iconLock.enabled = true;
            }
        }


        for (int i = 0, size = cardGrid.transform.childCount; i < size; i++)
        {
            Transform item = cardGrid.transform.GetChild(i);
            ItemEncyclopediaData ied = item.GetComponent<ItemEncyclopediaData>();

            
            // Enum.Parse throws if an item's entity name is not a Cards member; every card item
            // therefore needs a Cards-valued name.
            Cards card = ((Cards)Enum.Parse(typeof(Cards), ied.gameEntitySL.name));
            bool isOpen = ProfileManager.Instance.Profile.IsOpenCard(card);


            // Cards can also unlock through IsOpenCard, unlike creeps and heroes.
            if (ied.gameEntitySL.unlock_prerequisite.Confirm(ProfileManager.Instance.Profile) || isOpen||openAllItems == true)
            {
                if (ied.bm != null)
                    ied.bm.enabled = true;
                if (ied.check != null)
                    ied.check.enabled = true;
                if (ied.iconCharacter != null)
                {
                    ied.iconCharacter.enabled = true;
                }
                if (ied.iconLock != null)
                    ied.iconLock.enabled = false;

            }
            else
            {
                if (ied.bm != null)
                    ied.bm.enabled = false;
                if (ied.check != null)
                    ied.check.enabled = false;
                if (ied.iconCharacter != null)
                    ied.iconCharacter.enabled = false;
                if (ied.iconLock != null)
                    ied.iconLock.enabled = true;
            }
        }

        Transform grid = storyGrid.transform.GetChild(0);
        for (int i = 0, size = grid.GetChildCount(); i < size; i++)
        {
            Transform item = grid.GetChild(i);
            ItemEncyclopediaData ied = item.GetComponent<ItemEncyclopediaData>();


            if (ied.hero.unlock_prerequisite.Confirm(ProfileManager.Instance.Profile)||openAllItems == true)
            {
                if (ied.bm != null)
                    ied.bm.enabled = true;
                if (ied.check != null)
                    ied.check.enabled = true;
                if (ied.iconCharacter != null)
                {
                    ied.iconCharacter.enabled = true;
                }
                if (ied.iconLock != null)
                    ied.iconLock.enabled = false;
            }
            else
            {
                if (ied.bm != null)
                    ied.bm.enabled = false;
                if (ied.check != null)
                    ied.check.enabled = false;
                if (ied.iconCharacter != null)
                    ied.iconCharacter.enabled = false;
                if (ied.iconLock != null)
                    ied.iconLock.enabled = true;
            }
        }

        Transform storyСomics = storyGrid.transform.GetChild(1);
        int compsСounter = storyСomics.GetChildCount();

        bool flag = false;

        // Starts at 1 because child 0 of the comics block is its header.
        for (int i = 1; i < compsСounter; i++)
        {
            Transform item = storyСomics.GetChild(i);
            ItemEncyclopediaData ied = item.GetComponent<ItemEncyclopediaData>();
            if (ied.comData.unlock_prerequisite.Confirm(ProfileManager.Instance.Profile) == true || openAllItems == true)
            {
                // Records that at least one comics item is unlocked; only then is the header shown
                // below.
                flag = true;
                if (item.gameObject.active == false)
                {
                    item.gameObject.SetActiveRecursively(true);
                }
             
            }
            else
            {
                if (item.gameObject.active == true)
                {
                    item.gameObject.SetActiveRecursively(false);
                }
            }
        }

        Transform storyСomicsHeader = storyСomics.GetChild(0);
        if (flag == true)
        {
                if (storyСomicsHeader.gameObject.active == false)
                {
                    storyСomicsHeader.gameObject.SetActiveRecursively(true);
                }
        }
        else
        {
                if (storyСomicsHeader.gameObject.active == true)
                {
                    storyСomicsHeader.gameObject.SetActiveRecursively(false);
                }
        }

        // A real panel activation passes a sender, so the current tab's selection and info card
        // are refreshed against the new lock states.
        if (sender != null)
        {
            SwitchTab(null, null);
        }
    }

    /// <summary>
    /// Переключение варианта табов.
    /// </summary>
    private void SwitchTab(object sender, EventArgs ar)
    {
        if (tabControl != null)
        {
            switch (tabControl.panelManager.CurrentPanel.name)
            {
                case "Enemy":
                    tabControl.panelManager.initPanelIndex = 0;

                    if (activeComicsInfo == true)
                    {

                        comicsInfo.SetActiveRecursively(false);
                        comicsInfo.GetComponent<UITweenContainer>().Play(false);
                        activeComicsInfo = false;
                    }
                    TapElement(firstKey);

                    //ставим галочку в первом элементе
                    for (int i = 0; i < enemyGrid.transform.GetChildCount(); i++)
                    {
                        Transform item = enemyGrid.transform.GetChild(i);
                        // The suffix after "/" is the entity name: "3/Key" becomes "Key".
                        if (firstKey.name == item.name.Remove(0, item.name.IndexOf("/") + 1)&&(firstKey.unlock_prerequisite.Confirm(ProfileManager.Instance.Profile)))
                        {
                            item.GetComponent<UICheckbox>().isChecked = true;
                        }
                        else { UICheckbox b = item.GetComponent<UICheckbox>(); b.isChecked = false; b.checkSprite.alpha = 0; }
                    }

                    if (enemyGrid.transform.GetChildCount() > 0 && firstKey.unlock_prerequisite.Confirm(ProfileManager.Instance.Profile))
                    {
                    }
                    else
                    {
                        _infoCardController.Hide();
                    }
                    comicsInfo.SetActiveRecursively(false);
                    break;

                case "Card":
                    tabControl.panelManager.initPanelIndex = 1;
                    if (activeComicsInfo == true)
                    {
                        comicsInfo.SetActiveRecursively(false);
                        comicsInfo.GetComponent<UITweenContainer>().Play(false);
                        activeComicsInfo = false;
                    }
                    TapElement(secondKey);

                    // Enum.Parse throws on a null secondKey, so this tab needs at least one named
                    // tower card.
                    Cards sk = ((Cards)Enum.Parse(typeof(Cards), secondKey));
                    bool isOpen = ProfileManager.Instance.Profile.IsOpenCard(sk);

                    for (int i = 0; i < cardGrid.transform.GetChildCount(); i++)
                    {
                        Transform item = cardGrid.transform.GetChild(i);
                        if (secondKey == item.name.Remove(0, item.name.IndexOf("/") + 1)&&isOpen)
                        {
                            item.GetComponent<UICheckbox>().isChecked = true;
                        }
                        else { item.GetComponent<UICheckbox>().isChecked = false; }
                    }
                    if (enemyGrid.transform.GetChildCount() > 0 && isOpen)
                    {
                    }
                    else
                    {
                        _infoCardController.Hide();
                    }
                    comicsInfo.SetActiveRecursively(false);
                    break;
                case "Story":
                    tabControl.panelManager.initPanelIndex = 2;
                    if (activeComicsInfo == true)
                    {
                        comicsInfo.SetActiveRecursively(false);
                        comicsInfo.GetComponent<UITweenContainer>().Play(false);
                        activeComicsInfo = false;
                    }
                    TapElementStoryHero(thirdKey);
                    Transform heroGrid = storyGrid.transform.GetChild(0);

                    for (int i = 0; i < heroGrid.GetChildCount(); i++)
                    {
                        Transform item = heroGrid.transform.GetChild(i);
                        if (thirdKey.name == item.name.Remove(0, item.name.IndexOf("/") + 1)&&thirdKey.unlock_prerequisite.Confirm(ProfileManager.Instance.Profile))
                        {
                            item.GetComponent<UICheckbox>().isChecked = true;
                        }
                        else { UICheckbox t = item.GetComponent<UICheckbox>(); t.isChecked = false; t.checkSprite.alpha = 0; }
                    }


                    if (enemyGrid.transform.GetChildCount() > 0 && thirdKey.unlock_prerequisite.Confirm(ProfileManager.Instance.Profile))
                    {
                    }
                    else
                    {
                        _infoCardController.Hide();
                        TapElementStoryComics("Encyclop_comiks_s_01");
                        return;
                    }
                    
                    break;
            }
            // Reset after every switch except the comics fallback, so the next comics tap always replays the opening tween.
            activeComicsInfo = false;
        }
    }

    /// <summary>
    /// Receives the grid item from UIButtonMessage and strips the "index/" prefix to get the card
    /// key.
    /// </summary>
    public void TapElement(GameObject go)
    {
        TapElement(go.name.Remove(0, go.name.IndexOf("/") + 1));
    }
   
    public void TapElementStoryHero(GameObject go)
    {

       TapElementStoryHero(go.name.Remove(0, go.name.IndexOf("/") + 1));
    }

    public void TapElement(GameEntitySL geSL)
    {
        TapElement(geSL.name);
    }

    public bool activeComicsInfo = true;
    /// <summary>
    /// Hides the comics panel with its closing tween if shown, then shows the hero found by name in
    /// storySL.
    /// </summary>
    public void TapElementStoryHero(Hero hero)
    {
        if (activeComicsInfo == true)
        {
            comicsInfo.SetActiveRecursively(false);
            comicsInfo.GetComponent<UITweenContainer>().Play(false);
            activeComicsInfo = false;
        }
        _infoCardController.ShowHero(storySL.GetHeroAtName(hero.name));
    }
    public void TapElementStoryHero(string name)
    {
        if (activeComicsInfo == true)
        {
            comicsInfo.SetActiveRecursively(false);
            comicsInfo.GetComponent<UITweenContainer>().Play(false);
            activeComicsInfo = false;
        }
        _infoCardController.ShowHero(storySL.GetHeroAtName(name));
    }


    public void TapElementStoryComics(GameObject go)
    {

        TapElementStoryComics(go.name);
    }

    /// <summary>
    /// Hides the info card, then opens the comics panel and plays its tween only if it was closed.
    /// It fills the icon and localized text from the named ComicsData and remembers that data for
    /// StartComics.
    /// </summary>
    public void TapElementStoryComics(string comicsName)
    {
        _infoCardController.Hide();
        if (activeComicsInfo == false)
        {
            comicsInfo.SetActiveRecursively(true);
            comicsInfo.GetComponent<UITweenContainer>().Play(true);
            activeComicsInfo = true;
        }
        comicsInfo.transform.FindChild("ComicsIcon").GetComponent<UISprite>().spriteName = storySL.GetComicsDataAtName(comicsName).infoIcon;
        comicsInfo.transform.FindChild("StoryLabel").GetComponent<UILabel>().text = Localization.instance.Get(storySL.GetComicsDataAtName(comicsName).infoText);
        lastSelectedComicsData = storySL.GetComicsDataAtName(comicsName);
    }



    /// <summary>
    /// A null key does nothing. Any other key is parsed as a Cards value; Enum.Parse throws if it
    /// is not one. Creeps open through ShowCreep with the key's string form, and all other
    /// categories through Show; both use ShowUpdate mode.
    /// </summary>
    public void TapElement(string key)
    {
        if (key == null)
        {
            return;
        }

        CardResource cr = ResourceManager.Instance.CardResources[((Cards)Enum.Parse(typeof(Cards), key))];
     

        if (cr.CardSL.category != CardCategories.Creeps)
        {
            _infoCardController.Show(cr.CardSL.key, InfoCardController.InfoCardModes.ShowUpdate);
        }
        else
        {
            _infoCardController.ShowCreep(cr.CardSL.key.ToString(), InfoCardController.InfoCardModes.ShowUpdate);
        }
    }

    public void StartComics()
    {
        // Makes the next Start of this panel open on the story tab.
        LevelManager.Instance.SavePanelState = "EncyclopediaPanel";
        LevelManager.Instance.StartComics(lastSelectedComicsData.sceneName);
    }
}
