using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start's menu scene: the play menu, the top bar and the friends strip.
/// </summary>
public partial class ConnectionController
{
	/// <summary>
	/// The play menu "PlayMenuPanel": PlayMenuController with its Play (the first play's intro
	/// comics, else the map), Options (the settings) and Exit (the exit question) buttons, and the
	/// buttons to the main menu's leaderboards (the one PlayMenuController enables), achievements
	/// and encyclopedia, each coming back to the play menu.
	/// </summary>
	private static UIPanelController PlayMenuPanel(GameObject menu)
	{
		GameObject panel = Child(menu, "PlayMenuPanel");
		panel.SetActive(false);
		UIPanelController controller = panel.AddComponent<UIPanelController>();
		UIPanelManager manager = menu.GetComponent<UIPanelManager>();
		PlayMenuController play = panel.AddComponent<PlayMenuController>();
		play.scoreButtonChangePanel = ChangePanelButton(panel, "ScoreButton", manager, "ScorePanel", "PlayMenuPanel");
		ChangePanelButton(panel, "AchievesButton", manager, "AchievesPanel", "PlayMenuPanel");
		ChangePanelButton(panel, "EncyclopediaButton", manager, "EncyclopediaPanel", "PlayMenuPanel");
		Message(Child(panel, "PlayButton"), panel, "PlayButtonClick");
		Message(Child(panel, "OptionsButton"), panel, "OptionsClickHandler");
		Message(Child(panel, "ExitButton"), panel, "ExitClickHandler");
		panel.SetActive(true);
		return controller;
	}

	/// <summary>
	/// The main menu's bars over its panels: the top bar and, on the play menu, the friends strip.
	/// </summary>
	private static void PlayMenuScreens(MenuScreens screens, GameObject menu)
	{
		TopPanel(screens, menu);
		FriendsStrip(menu, menu.transform.FindChild("PlayMenuPanel").gameObject);
	}

	/// <summary>
	/// The top bar "TopPanel" over the main menu's panels: TopPanelController with the labels it
	/// fills from the profile (level, name, silver, gold, real money, cards/limit), the experience
	/// bar whose hint (experience/next level) shows while the mouse is over the bar, and the
	/// player's avatar on a friend card; its shop is the secondary menu's "ShopPanel" (if built).
	/// </summary>
	private static void TopPanel(MenuScreens screens, GameObject menu)
	{
		GameObject bar = Child(menu, "TopPanel");
		bar.SetActive(false);
		TopPanelController top = bar.AddComponent<TopPanelController>();
		top.secondaryMenu = screens.Secondary;
		top.panelController = screens.SecondaryPanels.FirstOrDefault(p => p.name == "ShopPanel");
		top.playerAvatar = FriendCard(bar, "PlayerAvatar");
		Placeholders(top);
		GameObject exp = top.expaProgressBar.gameObject;
		exp.AddComponent<BoxCollider>();
		foreach (UIButtonMessage.Trigger trigger in new[] { UIButtonMessage.Trigger.OnMouseOver, UIButtonMessage.Trigger.OnMouseOut })
		{
			UIButtonMessage message = exp.AddComponent<UIButtonMessage>();
			message.target = bar;
			message.trigger = trigger;
			message.functionName = trigger == UIButtonMessage.Trigger.OnMouseOver ? "ShowEXPHint" : "HideEXPHint";
		}
		bar.SetActive(true);
	}

	/// <summary>
	/// A friend card (the strip's card template, the top bar's avatar): its checkbox and collider,
	/// its own panel, the avatar texture, the player's and medal sprites, and the children
	/// FriendsDeckCard finds by name: the name "Label" and its background "LabelBg", the second
	/// name line "SecondLabel" and the position "Prize" with its label.
	/// </summary>
	private static FriendsDeckCard FriendCard(GameObject parent, string name)
	{
		GameObject card = Child(parent, name);
		card.AddComponent<UICheckbox>();
		card.AddComponent<BoxCollider>();
		Child(card, "Label").AddComponent<UILabel>();
		Child(card, "LabelBg").AddComponent<UISprite>();
		Child(card, "SecondLabel").AddComponent<UILabel>();
		Placeholders(Child(card, "Prize").AddComponent<IconTextFieldController>());
		card.AddComponent<UIPanel>();
		FriendsDeckCard friend = card.AddComponent<FriendsDeckCard>();
		Placeholders(friend);
		return friend;
	}

	/// <summary>
	/// The friends strip on the play menu: the root "FriendsPanel" (down, closed, at the start)
	/// with FriendsPanelController and its opened tween (the deck rising from minimized to opened;
	/// the controller aims the title and arrow entries itself), and the objects it finds by name
	/// on the play menu: the up/down checkbox with its two arrows, the title label, the two slide
	/// buttons and the mini tween that brings the strip up. The deck it instantiates (the cards'
	/// grid, the background and its anchors) and the friend card the deck fills lie under an
	/// inactive holder, so they never wake.
	/// </summary>
	private static void FriendsStrip(GameObject menu, GameObject play)
	{
		GameObject upDown = Child(play, "UpDownButton");
		upDown.AddComponent<BoxCollider>();
		upDown.AddComponent<UICheckbox>();
		Child(upDown, "upArrowCheckbox").AddComponent<UISprite>();
		Child(upDown, "downArrowCheckbox").AddComponent<UISprite>();
		Child(play, "labelInTitle").AddComponent<UILabel>();
		foreach (string name in new[] { "SlideRight", "SlideLeft" })
		{
			GameObject slide = Child(play, name);
			slide.AddComponent<BoxCollider>();
			Child(slide, "Background").AddComponent<UISlicedSprite>();
			Child(slide, "Label").AddComponent<UILabel>();
			slide.AddComponent<UIButtonController>();
		}

		GameObject strip = Child(play, "FriendsPanel");
		strip.SetActive(false);
		strip.transform.localPosition = new Vector3(0f, -200f, 0f);
		GameObject miniTween = Child(play, "MiniTweenCont");
		miniTween.SetActive(false);
		miniTween.AddComponent<UITweenContainer>().vector3Tweens = new[] { StripMove(strip, new Vector3(0f, -200f, 0f), Vector3.zero) };
		miniTween.SetActive(true);
		UITweenContainer opened = strip.AddComponent<UITweenContainer>();
		opened.vector3Tweens = Enumerable.Range(0, 9).Select(i => i == 3 ? StripMove(null, new Vector3(0f, -80f, 0f), Vector3.zero) : new UITweenContainer.TargetTweenVector3 { duration = 0.2f }).ToArray();
		opened.alfaTweens = Enumerable.Range(0, 3).Select(i => new UITweenContainer.TargetTweenColorAlfa { duration = 0.2f }).ToArray();
		strip.AddComponent<FriendsPanelController>().friendsPanelPrefab = FriendsDeckPrefab(menu);
		strip.SetActive(true);
	}

	private static UITweenContainer.TargetTweenVector3 StripMove(GameObject target, Vector3 from, Vector3 to)
	{
		return new UITweenContainer.TargetTweenVector3 { target = target, duration = 0.2f, type = UITweenContainer.TweenVector3Types.Position, from = from, to = to };
	}

	/// <summary>
	/// The strip's deck template "FriendsDeck" and its friend card template, under an inactive holder.
	/// </summary>
	private static GameObject FriendsDeckPrefab(GameObject menu)
	{
		GameObject holder = Child(menu, "FriendsPrefabs");
		holder.SetActive(false);
		GameObject deck = Child(holder, "FriendsDeck");
		Child(deck, "Grid").AddComponent<UIGrid>().cellWidth = 76f;
		FriendsDeckPanelController controller = deck.AddComponent<FriendsDeckPanelController>();
		controller._deckCards = new List<FriendsDeckCard>();
		controller.deckCardPrefab = FriendCard(holder, "FriendCard").gameObject;
		controller.background = Child(deck, "background").transform;
		controller.leftAnchor = Child(deck, "leftAnchor").transform;
		controller.rightAnchor = Child(deck, "rightAnchor").transform;
		return deck;
	}
}
