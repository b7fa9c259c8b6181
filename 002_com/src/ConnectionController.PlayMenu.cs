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
	/// The main menu's bars over its panels: the top bar and the friends strip.
	/// </summary>
	private static void PlayMenuScreens(MenuScreens screens, GameObject menu)
	{
	}
}
