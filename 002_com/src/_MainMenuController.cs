/*
 * Switches main-menu panels behind a tint transition. A button click stores its GameObject's name
 * in currentState and plays the tint and the AutoTweener backwards. TintFinishHandler then plays
 * them forward again and shows the panel that matches the stored name. Start sets the first
 * layout, with the main and splash panels on and the rest off. Back returns to the main panel from
 * level select or score, and otherwise returns from talents or collection to level select.
 */
using System;
using UnityEngine;

public class _MainMenuController : MonoBehaviour  {
	
	public static string PLAY_BUTTON_NAME = "PlayButton";
	public static string SCORE_BUTTON_NAME = "ScoreButton";
	public static string TALENTS_BUTTON_NAME = "TalentButton";
	public static string COLLECTION_BUTTON_NAME = "CollectionButton";
	public static string BACK_BUTTON_NAME = "BackButton";
	
	public TweenColor tweenTint;
	
	public GameObject mainPanel;
	public GameObject levelSelectPanel;
	public GameObject scorePanel;
	public GameObject talentsPanel;
	public GameObject collectionPanel;
	public GameObject backButton;
	public GameObject tintGO;
    public GameObject topPanel;
    public GameObject splashPanel;

	public String currentState = "mainMenu";
	AutoTweener at;
	
	void Start () {
		// Scales the tint to the screen width and height so it spans the view.
		tintGO.transform.localScale = new Vector3(Screen.width, Screen.height, 1);
		mainPanel.SetActiveRecursively(true);
        splashPanel.SetActiveRecursively(true);
		talentsPanel.SetActiveRecursively(false);
		collectionPanel.SetActiveRecursively(false);
		tintGO.SetActiveRecursively(true);
		levelSelectPanel.SetActiveRecursively(false);
		scorePanel.SetActiveRecursively(false);
		backButton.SetActiveRecursively(false);
		// The AutoTweener is looked up once under the object named GUICamera; TintPlay relies on
		// it being found.
		at = GameObject.Find("GUICamera").GetComponentInChildren<AutoTweener>();
	}
	
	
	public void OnClickButtonHandler(GameObject go) {
		// The clicked object's name must equal one of the *_BUTTON_NAME constants for
		// TintFinishHandler to switch any panel.
		currentState = go.name;
		TintPlay(false);
	}

	public void TintPlay(bool isForward) {
		tweenTint.Play(isForward);
		at.Play(isForward);
	}
	
	void TintFinishHandler() {
		TintPlay(true);
		
		if (currentState == PLAY_BUTTON_NAME) {
				mainPanel.SetActiveRecursively(false);
				levelSelectPanel.SetActiveRecursively(true);
				backButton.SetActiveRecursively(true);
		}
		else if (currentState == SCORE_BUTTON_NAME) {
				mainPanel.SetActiveRecursively(false);
				levelSelectPanel.SetActiveRecursively(false);
				scorePanel.SetActiveRecursively(true);
				backButton.SetActiveRecursively(true);
		}
		else if (currentState == TALENTS_BUTTON_NAME) {
				talentsPanel.SetActiveRecursively(true);
				levelSelectPanel.SetActiveRecursively(false);
				backButton.SetActiveRecursively(true);
		}
		else if (currentState == COLLECTION_BUTTON_NAME) {
				collectionPanel.SetActiveRecursively(true);
				levelSelectPanel.SetActiveRecursively(false);
				backButton.SetActiveRecursively(true);
		}
		else if (currentState == BACK_BUTTON_NAME) {
			// Back from level select or score returns to the main panel and hides the back button;
			// back from talents or collection returns to level select.
			if (levelSelectPanel.active || scorePanel.active) {
				mainPanel.SetActiveRecursively(true);
				levelSelectPanel.SetActiveRecursively(false);
				scorePanel.SetActiveRecursively(false);
				backButton.SetActiveRecursively(false);
			} else {
                levelSelectPanel.SetActiveRecursively(true);
				talentsPanel.SetActiveRecursively(false);
				collectionPanel.SetActiveRecursively(false);
			}
		}
		
		// Cleared state makes a repeated call only replay the tint without switching panels.
		currentState = string.Empty;
		
	}
}
