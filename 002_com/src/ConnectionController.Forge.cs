using System.Linq;
using UnityEngine;

/// <summary>
/// The start's menu scene: the forge with its fuse and evolution sub-panels.
/// </summary>
public partial class ConnectionController
{
	/// <summary>
	/// The secondary menu's forge panel "ForgePanel" (the map's ForgeButton opens it; its
	/// CloseButton closes it): ForgePanelController over its own panel manager "Tabs" with the fuse
	/// and evolution sub-panels (fuse first) and the tab strip between them, the card selector both
	/// sub-panels fill their slots from, and the templates they copy (absent art: placeholders)
	/// under the inactive holder "ForgePrefabs". The forge stays awake while another panel is
	/// shown, as its sub-panels' manager must have started before the card popup's Fuse or Evol
	/// button opens a sub-panel on a card: the popup's forge is this one.
	/// </summary>
	private static void ForgeScreens(MenuScreens screens, GameObject secondary)
	{
		var templates = new GameObject("ForgePrefabs");
		templates.SetActive(false);
		// The slots' cards are shown and hidden by their sub-panels only (a sub-panel hides its slot
		// cards as it starts, before their own Start, which would hide a card shown since).
		GameObject infoCard = InfoCard(templates, "InfoCard", false).gameObject;
		GameObject mediumCard = ForgeMediumCard(templates);
		GameObject statsInfoBar = Child(templates, "StatsInfoBar");
		Placeholders(statsInfoBar.AddComponent<StatsInfoBarController>());

		GameObject panel = Child(secondary, "ForgePanel");
		UIPanelController forgePanel = panel.AddComponent<UIPanelController>();
		Message(Child(panel, "CloseButton"), panel, "Close");
		CardSelector selector = ForgeCardSelector(panel, mediumCard);

		ForgePanelController forge = panel.AddComponent<ForgePanelController>();
		forge.fuseController = FusePanel(panel, forgePanel, screens, selector, infoCard, mediumCard, FuseAnimationPrefab(templates, infoCard, mediumCard), statsInfoBar);
		forge.evolController = EvolutionPanel(panel, forgePanel, screens, selector, infoCard, EvolveAnimationPrefab(templates), statsInfoBar);
		UIPanelController[] tabs = { forge.fuseController.GetComponent<UIPanelController>(), forge.evolController.GetComponent<UIPanelController>() };
		ForgeTabs(Child(panel, "Tabs"), tabs);

		screens.InfoCard.forge = forge;
		screens.SecondaryPanels.Add(forgePanel);
	}

	/// <summary>
	/// The forge's sub-panels' manager and its tab strip: a tab a sub-panel ("FuseTab",
	/// "EvolutionTab"), radio checkboxes that UITabControl switches the manager by and checks as the
	/// manager's panel changes.
	/// </summary>
	private static void ForgeTabs(GameObject tabs, UIPanelController[] panels)
	{
		UIPanelManager manager = tabs.AddComponent<UIPanelManager>();
		manager.panels = panels;
		UITabControl control = tabs.AddComponent<UITabControl>();
		control.panelManager = manager;
		control.tabs = panels.Select(p =>
		{
			GameObject tab = Child(tabs, p.name.Replace("Panel", "Tab"));
			tab.AddComponent<BoxCollider>();
			Child(tab, "Background").AddComponent<UISprite>();
			Child(tab, "Label").AddComponent<UILabel>();
			UIImageCheckbox checkbox = tab.AddComponent<UIImageCheckbox>();
			checkbox.isChecked = false;
			checkbox.radioButtonRoot = tabs.transform;
			return new UITabControl.TabLink { checkbox = checkbox, panelName = p.name };
		}).ToArray();
	}

	/// <summary>
	/// The fuse sub-panel "FusePanel": FuseController with the main card's place, the six fuel
	/// slots and their frames, the change buttons of the main card ("ChangeButton1") and of the
	/// fuel ("ChangeButton2", shown once a main card is in), the forecast, the price and the split
	/// button "FuseSplitButton" (the forecast's and price's widgets are placeholders); the animation
	/// it plays and the stats bar it shows after a fuse.
	/// </summary>
	private static FuseController FusePanel(GameObject forge, UIPanelController forgePanel, MenuScreens screens, CardSelector selector, GameObject infoCard, GameObject mediumCard, GameObject anim, GameObject statsInfoBar)
	{
		GameObject panel = Child(forge, "FusePanel");
		UIPanelController controller = panel.AddComponent<UIPanelController>();
		FuseController fuse = panel.AddComponent<FuseController>();
		fuse.infoCardPrefab = infoCard;
		fuse.infoCardPos = Child(panel, "InfoCardPos").transform;
		fuse.mediumCardPrefab = mediumCard;
		fuse.slotPosList = ForgeSlots(panel, "Slot", 6);
		fuse.framesList = ForgeSlots(panel, "Frame", 6).Select(t => t.gameObject.AddComponent<UISprite>()).ToArray();
		fuse.scController = selector;
		fuse.changeButton1 = ForgeSlotButton(panel, "ChangeButton1", out fuse.changeButtonLabel1);
		fuse.changeButton1.gameObject.AddComponent<UIImageButton>();
		fuse.changeButton2 = ForgeSlotButton(panel, "ChangeButton2", out fuse.changeButtonLabel2);
		fuse.splitButton = ForgeSplitButton(panel, "FuseSplitButton");
		fuse.panelController = forgePanel;
		fuse.thisPanelController = controller;
		fuse.infoCardController = screens.InfoCard;
		fuse.panelManager = screens.Secondary;
		fuse.animPrefab = anim;
		fuse.statsInfoBarPrefab = statsInfoBar;
		Placeholders(fuse);
		return fuse;
	}

	/// <summary>
	/// The fuse animation's template: the main card's place, the six places the fuel cards fly in
	/// from, and the effect that follows the level bar, with its level-up effect (absent art: none).
	/// </summary>
	private static GameObject FuseAnimationPrefab(GameObject holder, GameObject infoCard, GameObject mediumCard)
	{
		GameObject anim = Child(holder, "FuseAnimation");
		FuseAnimationController animation = anim.AddComponent<FuseAnimationController>();
		animation.infoCardPrefab = infoCard;
		animation.mainCardContainer = Child(anim, "MainCard").transform;
		animation.mediumCardPrefab = mediumCard;
		animation.mediumCardPositions = ForgeSlots(anim, "Card", 6);
		animation.fxContainer = Child(anim, "FX");
		animation.levelFxComponent = Child(animation.fxContainer, "LevelFX").AddComponent<UIFXComponent>();
		animation.levelFxComponent.fxs = new UIFXS[0];
		return anim;
	}

	/// <summary>
	/// The evolution sub-panel "EvolutionPanel": EvolutionController with its two cards' places,
	/// the big change buttons of both slots ("EvolChangeButton1Big", "EvolChangeButton2Big"), the
	/// small ones beside the filled slots ("EvolChangeButton1", "EvolChangeButton2", shown once slot
	/// one is in), the forecast, the price and the split button "EvolSplitButton" (the forecast's
	/// and price's widgets are placeholders); the animation it plays and the stats bar it shows
	/// after an evolution.
	/// </summary>
	private static EvolutionController EvolutionPanel(GameObject forge, UIPanelController forgePanel, MenuScreens screens, CardSelector selector, GameObject infoCard, GameObject anim, GameObject statsInfoBar)
	{
		GameObject panel = Child(forge, "EvolutionPanel");
		UIPanelController controller = panel.AddComponent<UIPanelController>();
		EvolutionController evol = panel.AddComponent<EvolutionController>();
		evol.infoCardPrefab = infoCard;
		evol.infoCard1Pos = Child(panel, "InfoCard1Pos").transform;
		evol.infoCard2Pos = Child(panel, "InfoCard2Pos").transform;
		evol.scController = selector;
		evol.evolChangeButton1Big = ForgeSlotButton(panel, "EvolChangeButton1Big", out evol.changeButtonLabel1);
		UILabel label;
		ForgeSlotButton(panel, "EvolChangeButton1", out label);
		evol.evolChangeButton2Big = ForgeSlotButton(panel, "EvolChangeButton2Big", out evol.changeButtonLabel2).gameObject;
		evol.evolChangeButton2Big.AddComponent<UISprite>();
		evol.evolChangeButton2 = ForgeSlotButton(panel, "EvolChangeButton2", out label).gameObject;
		evol.splitButton = ForgeSplitButton(panel, "EvolSplitButton");
		evol.panelController = forgePanel;
		evol.thisPanelController = controller;
		evol.infoCardController = screens.InfoCard;
		evol.panelManager = screens.Secondary;
		evol.animPrefab = anim;
		evol.statsInfoBarPrefab = statsInfoBar;
		Placeholders(evol);
		return evol;
	}

	/// <summary>
	/// The evolution animation's template: the two cards it shows, and its clip, whose end calls
	/// OnEndAnimation.
	/// </summary>
	private static GameObject EvolveAnimationPrefab(GameObject holder)
	{
		GameObject anim = Child(holder, "EvolveAnimation");
		EvolvAnimController animation = anim.AddComponent<EvolvAnimController>();
		animation.infoCardSlot1 = InfoCard(anim, "Card1", true);
		animation.infoCardSlot2 = InfoCard(anim, "Card2", true);
		anim.AddComponent<Animation>();
		anim.AddComponent<EvolveClip>();
		return anim;
	}

	/// <summary>
	/// The evolution animation's clip (absent art: a blank clip of a second and a half) plays as
	/// the animation wakes, and its end event calls OnEndAnimation, as the art's clip does.
	/// Instantiate does not copy an Animation's clips, so each copy gets its clip on waking.
	/// </summary>
	private class EvolveClip : MonoBehaviour
	{
		private const string CLIP = "Evolution";
		private bool _ended;

		void Awake()
		{
			GetComponent<Animation>().AddClip(new AnimationClip { length = 1.5f, wrapMode = WrapMode.Once }, CLIP);
		}

		void Start()
		{
			GetComponent<Animation>().Play(CLIP);
		}

		void Update()
		{
			if (!_ended && !GetComponent<Animation>().IsPlaying(CLIP))
			{
				_ended = true;
				SendMessage("OnEndAnimation");
			}
		}
	}

	/// <summary>
	/// The card selector "CardSelector" (so named, as the tutorial finds it) that the fuse and
	/// evolution fill their slots from, off screen until a change button brings it up: its list of
	/// medium cards on a grid, the label shown when no card fits, the filter over the list (its
	/// buttons "1", "2", "3" for rarity, power and date, each with its arrow) and its OK and Cancel
	/// buttons.
	/// </summary>
	private static CardSelector ForgeCardSelector(GameObject forge, GameObject mediumCard)
	{
		GameObject go = Child(forge, "CardSelector");
		go.transform.localPosition = new Vector3(0f, -5000f, -600f);
		GameObject list = Child(go, "List");
		UIListHelper listHelper = list.AddComponent<UIListHelper>();
		listHelper.grid = Child(list, "Grid").AddComponent<UIGrid>();
		listHelper.itemPrefab = mediumCard;
		CardSelector selector = go.AddComponent<CardSelector>();
		selector.listSelector = listHelper;
		selector.noCards = Child(go, "NoCards").AddComponent<UILabel>();
		GameObject filter = Child(go, "Filter");
		selector.cardFilter = filter.AddComponent<CardFilter>();
		selector.cardFilter.list = listHelper;
		selector.cardFilter.filterPanel = new System.Collections.Generic.List<CardFilter.TypeFilter> { CardFilter.TypeFilter.Rarity, CardFilter.TypeFilter.Power, CardFilter.TypeFilter.Chronology };
		GameObject buttons = Child(filter, "Grid");
		foreach (string key in new[] { "1", "2", "3" })
		{
			GameObject button = Child(buttons, key);
			Message(button, filter, "ClickFilter");
			Child(button, "ButtonArrow").AddComponent<UISprite>();
		}
		Message(Child(go, "OkButton"), go, "PressOK");
		Message(Child(go, "CancelButton"), go, "PressCancel");
		return selector;
	}

	/// <summary>
	/// A medium card as the forge's lists and slots show it: the card that takes the click, its art
	/// and widgets (placeholders) and its drag detector.
	/// </summary>
	private static GameObject ForgeMediumCard(GameObject holder)
	{
		GameObject card = Child(holder, "MediumCard");
		card.AddComponent<BoxCollider>();
		MediumCardController medium = card.AddComponent<MediumCardController>();
		medium.cardSprite = AtlasSprite(card, "CardSprite");
		Placeholders(medium);
		card.AddComponent<DragDirect>();
		return card;
	}

	/// <summary>
	/// Places in a row: the named children, numbered from 0.
	/// </summary>
	private static Transform[] ForgeSlots(GameObject parent, string name, int count)
	{
		return Enumerable.Range(0, count).Select(i => Child(parent, name + i).transform).ToArray();
	}

	/// <summary>
	/// A slot's change button: it sends changeButtonHandler (with itself, whose name tells the
	/// slot) to its sub-panel; its label says Add or Change.
	/// </summary>
	private static UIButtonMessage ForgeSlotButton(GameObject panel, string name, out UILabel label)
	{
		GameObject button = Child(panel, name);
		Message(button, panel, "changeButtonHandler");
		label = Child(button, "Label").AddComponent<UILabel>();
		return button.GetComponent<UIButtonMessage>();
	}

	/// <summary>
	/// A split button: it takes clicks while its collider is on and sends splitButtonHandler to its
	/// sub-panel.
	/// </summary>
	private static UIButton ForgeSplitButton(GameObject panel, string name)
	{
		GameObject button = Child(panel, name);
		Message(button, panel, "splitButtonHandler");
		Child(button, "Label").AddComponent<UILabel>();
		return button.AddComponent<UIButton>();
	}
}
