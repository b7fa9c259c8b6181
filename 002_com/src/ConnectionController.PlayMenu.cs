using UnityEngine;

/// <summary>
/// The start's menu scene: the play menu, the top bar and the friends strip.
/// </summary>
public partial class ConnectionController
{
	/// <summary>
	/// The main menu's bars over its panels: the top bar and the friends strip.
	/// </summary>
	private static void PlayMenuScreens(MenuScreens screens, GameObject menu)
	{
	}
}
