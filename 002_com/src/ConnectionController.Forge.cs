using UnityEngine;

/// <summary>
/// The start's menu scene: the forge with its fuse and evolution sub-panels.
/// </summary>
public partial class ConnectionController
{
	/// <summary>
	/// The secondary menu's forge panel.
	/// </summary>
	private static void ForgeScreens(MenuScreens screens, GameObject secondary)
	{
	}
}
