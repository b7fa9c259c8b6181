using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start's menu scene: the talents, the achievements, the leaderboards and the encyclopedia.
/// </summary>
public partial class ConnectionController
{
	/// <summary>
	/// The secondary menu's talents panel and the main menu's achievements, score and
	/// encyclopedia panels. The templates these screens copy lie under an inactive holder beside
	/// the menus (a panel wakes its whole tree as it shows), so they never wake.
	/// </summary>
	private static void ProgressScreens(MenuScreens screens, GameObject menu, GameObject secondary)
	{
		var templates = new GameObject("ProgressPrefabs");
		templates.SetActive(false);
		screens.SecondaryPanels.Add(TalentsPanel(secondary, templates));
	}

	/// <summary>
	/// The secondary menu's talents panel "TalentsPanel", asleep until shown: the talents menu
	/// "TalentsMenu" (TalentMenuController; the radio group of the talent cells, which the cells
	/// find by name) with the grid of cells, the strips of the talent levels, and the deck
	/// "TalentsDeck" under a holder (the deck finds the menu on its grandparent) that shows the
	/// chosen talent: its copy of the cell, the labels it finds by name, and its buy button, which
	/// its click handler asks to be named "PlusButton"; the Back button closes the panel.
	/// </summary>
	private static UIPanelController TalentsPanel(GameObject secondary, GameObject templates)
	{
		UIPanelController panel = BlankPanel(secondary, "TalentsPanel");
		GameObject icon = TalentIcon(templates);
		GameObject strip = Child(templates, "TalentStrip");
		Child(strip, "Level").AddComponent<UILabel>();
		GameObject menuObject = Child(panel.gameObject, "TalentsMenu");
		TalentMenuController talentMenu = menuObject.AddComponent<TalentMenuController>();
		GameObject gridObject = Child(menuObject, "Grid");
		talentMenu.grid = gridObject.AddComponent<TalentsGridController>();
		talentMenu.grid.grid = gridObject.AddComponent<UIGrid>();
		talentMenu.grid.talentIconPrefab = icon;
		talentMenu.talentGridStripPrefab = strip;
		talentMenu.talentGridStripPapa = Child(menuObject, "Strips").AddComponent<UIGrid>().transform;

		GameObject deckObject = Child(Child(menuObject, "DeckHolder"), "TalentsDeck");
		TalentDeckController deck = deckObject.AddComponent<TalentDeckController>();
		deck.talentIconPrefab = icon;
		deck.currSprite = Child(deckObject, "CurrSprite").AddComponent<UISprite>();
		deck.textBg = Child(deckObject, "TextBg").AddComponent<UISprite>();
		foreach (string label in new[] { "requiredText", "talentName", "talentDescription" })
		{
			Child(deckObject, label).AddComponent<UILabel>();
		}
		GameObject plus = Child(deckObject, "PlusButton");
		plus.AddComponent<BoxCollider>();
		Child(plus, "Background").AddComponent<UISlicedSprite>();
		Child(plus, "Image").AddComponent<UISprite>();
		Child(plus, "Buy").AddComponent<UILabel>();
		Child(plus, "BuyGold").AddComponent<UILabel>();
		deck.plusButton = plus.AddComponent<UIButtonWithImageController>();
		Message(Child(panel.gameObject, "BackButton"), secondary, "Back");
		return panel;
	}

	/// <summary>
	/// A talent cell: the checkbox (which tells its item it was checked) and the container of the
	/// two tweens the deck's copy moves by on the root, the item under it with its art, price,
	/// effects and lock, whose scale and fade tweens play as the talent unlocks.
	/// </summary>
	private static GameObject TalentIcon(GameObject templates)
	{
		GameObject root = Child(templates, "TalentIcon");
		root.AddComponent<BoxCollider>();
		UICheckbox check = root.AddComponent<UICheckbox>();
		check.checkSprite = Child(root, "Check").AddComponent<UISprite>();
		root.AddComponent<UITweenContainer>().vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3(), new UITweenContainer.TargetTweenVector3 { type = UITweenContainer.TweenVector3Types.Position } };
		GameObject item = Child(root, "Item");
		TalentItemController talent = item.AddComponent<TalentItemController>();
		Placeholders(talent);
		talent.blocked.gameObject.AddComponent<TweenScale>().enabled = false;
		talent.blocked.gameObject.AddComponent<TweenColorAlfa>().enabled = false;
		check.eventReceiver = item;
		return root;
	}
}
