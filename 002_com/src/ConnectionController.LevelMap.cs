using UnityEngine;

/// <summary>
/// The start's menu scene: the level map and the panels that open over it for a level.
/// </summary>
public partial class ConnectionController
{
	/// <summary>
	/// The main menu's level select panel with the map's buttons (blank, as the map's art is
	/// absent), and the secondary menu's level info (blank too).
	/// </summary>
	private static void LevelMapScreens(MenuScreens screens, GameObject menu, GameObject secondary)
	{
		UIPanelController levelSelect = BlankPanel(menu, "LevelSelectPanel");
		MapButtons(levelSelect.gameObject, screens.Secondary);
		screens.MainPanels.Add(levelSelect);
		screens.SecondaryPanels.Add(BlankPanel(secondary, "LevelInfoPanel"));
	}
}
