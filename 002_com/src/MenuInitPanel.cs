/*
 * Prepares the main and secondary menus when the UI root loads. It picks the main menu's starting
 * panel from LevelManager.SavePanelState, or falls back to LevelSelectPanel and then opens the
 * saved name in the secondary menu once that panel activates. It also syncs a fullscreen checkbox
 * with resolution changes and gates the leaderboard button on connectivity.
 */
using UnityEngine;
using System;

/// <summary>
/// Initialization of main window UI
/// Should be placed on root UI element
/// </summary>
public class MenuInitPanel : MonoBehaviour
{	
	public UIPanelManager mainMenu;
	public UIPanelManager secondaryMenu;
	
	UIImageCheckbox _fullscreenButton;

	private void Awake ()
	{
		if(ScreenResolutionManager.Instance != null) 
		{
			ScreenResolutionManager.Instance.ChangedResolution += Handle_resolutionManagerChangedResolution;
		}
		mainMenu.CurrentPanelChanged += HandleMainMenuCurrentPanelChanged;
		secondaryMenu.CurrentPanelChanged += HandleSecondaryMenuCurrentPanelChanged;
		
		// With no saved state, the first main-menu panel opens.
		if (string.IsNullOrEmpty(LevelManager.Instance.SavePanelState))
		{
			mainMenu.initPanelIndex = 0;
		}
		else
		{
			int panelIndex = mainMenu.GetPanelIndexByName(LevelManager.Instance.SavePanelState);
			// A negative index means the main menu has no panel by the saved name. The menu then
			// opens LevelSelectPanel and shows the saved name in the secondary menu afterwards.
			if (panelIndex >= 0)
			{
				mainMenu.initPanelIndex = panelIndex;
			}
			else
			{
				mainMenu.initPanelIndex = mainMenu.GetPanelIndexByName("LevelSelectPanel");
				UIPanelController panel = mainMenu.panels[mainMenu.initPanelIndex];
				// HandlePanelEventActivated removes itself after one run, so the secondary panel
				// opens only on the first activation.
				panel.EventActivated += HandlePanelEventActivated;
			}
		}

		// -1 starts the secondary menu with no panel shown.
		secondaryMenu.initPanelIndex = -1;

        GameObject go = GameObject.Find("FullscreenButton");
        if (null != go)
        {
            GameObject.Destroy(go);
        }
	}


	private void Handle_resolutionManagerChangedResolution(object sender, EventArgs e) 
	{
		if (null != _fullscreenButton) 
		{
			_fullscreenButton.isChecked = ScreenResolutionManager.Instance.FullScreen;			
		}
	}

	#region Handlers
	private void HandleSecondaryMenuCurrentPanelChanged (object sender, System.EventArgs e)
	{
		if (secondaryMenu.CurrentPanel != null)
		{
		}
	}

	private void HandleMainMenuCurrentPanelChanged (object sender, System.EventArgs e)
	{
		if (mainMenu.CurrentPanel != null)
		{
		}
	}
	
	private void HandlePanelEventActivated (object sender, System.EventArgs e)
	{
		secondaryMenu.StartSetCurrentPanel(LevelManager.Instance.SavePanelState);
		UIPanelController panel = mainMenu.panels[mainMenu.GetPanelIndexByName("LevelSelectPanel")];
		panel.EventActivated -= HandlePanelEventActivated;
	}
	#endregion

	#region Buttons handlers
	public void ToggleFullscreen()
	{
        if (TutorialManager.Instance.isShown)
            TutorialManager.Instance.Skip();
        if (ScreenResolutionManager.Instance != null)
        {
            ScreenResolutionManager.Instance.ChangeResolution(null, !Screen.fullScreen);
        }		
	}	

	public void ScoreClick ()
	{
		// When offline with no sync possible, a connection message replaces the score panel.
		if(TransactionManager.Instance.IsOffline && (SyncManager.Instance == null || !SyncManager.Instance.CanSync))
		{
			MessageBoxManager.Instance.Show(
				Localization.instance.Get("#LEADERBOARD_CONNECTION_TITLE"),
				Localization.instance.Get("#LEADERBOARD_CONNECTION_MESSAGE"),
				null,
				Localization.instance.Get("#OK")
				);
		}
		else{
			if (mainMenu.CurrentPanel != null)
			{
				// Leaving the level select panel also clears the secondary menu by setting it to
				// -1.
				if (mainMenu.CurrentPanel.name == "LevelSelectPanel")
				{
					secondaryMenu.StartSetCurrentPanel(-1);
				}
			}
			mainMenu.StartSetCurrentPanel("ScorePanel", "PlayMenuPanel");
		}
	}
	#endregion

	void OnDestroy ()
	{
		// Removes the handler from the long-lived singleton so it stops calling this destroyed
		// object.
		if (ScreenResolutionManager.Instance != null) ScreenResolutionManager.Instance.ChangedResolution -= Handle_resolutionManagerChangedResolution;
	}
}
