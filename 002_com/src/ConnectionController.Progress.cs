using UnityEngine;

/// <summary>
/// The start's menu scene: the talents, the achievements, the leaderboards and the encyclopedia.
/// </summary>
public partial class ConnectionController
{
	/// <summary>
	/// The secondary menu's talents panel and the main menu's achievements, score and
	/// encyclopedia panels.
	/// </summary>
	private static void ProgressScreens(MenuScreens screens, GameObject menu, GameObject secondary)
	{
	}
}
