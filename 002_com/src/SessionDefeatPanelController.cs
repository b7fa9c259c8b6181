/*
 * Runs the defeat screen. When the panel starts activating, it unlocks the UI camera, plays the
 * lose sound and shows a random localized defeat tip. Its two button handlers either reset the
 * level or end the session and return to the menu.
 */
using System;

using UnityEngine;

/// <summary>
/// Defeat panel controller
/// </summary>
public class SessionDefeatPanelController : MonoBehaviour {
	
	private UIPanelController _panel;

	public UILabel toolTipLabel;

	private void Awake() {
		_panel = GetComponent<UIPanelController>();
		_panel.EventStartActivating += Handle_panelEventStartActivating;
	}

	private void Handle_panelEventStartActivating (object sender, EventArgs e)
	{
		GUIUtils.LockUICamera(false);

		AudioManager.Instance.PlayEvent(new GameEntitySFXSL("sfx_lose", false, 0, 0.5f, false), null);
		// The integer overload of Random.Range excludes its upper bound, so tip suffixes run from
		// 0 to 8.
		toolTipLabel.text = Localization.instance.Get("#DEFEAT_TOOL_TIP_"+UnityEngine.Random.Range(0,9).ToString());
	}

	// Reset button handler
	private void OnReplayClick() {
		GameManager.Instance.SetState(com.fenbenix.td.core.GameStates.Reset, EventArgs.Empty);
	}
	
	// Continue button handler 
	private void OnContinueClick() {
		// Stop is raised before Exit, and only after both does the level return to the menu.
		GameManager.Instance.SetState(com.fenbenix.td.core.GameStates.Stop, EventArgs.Empty);
		GameManager.Instance.SetState(com.fenbenix.td.core.GameStates.Exit, EventArgs.Empty);

		LevelManager.Instance.BackToMenu();
	}
} // SessionDefeatPanelController
