using UnityEngine;

/// <summary>
/// The start's menu scene: the card collection with the deck, and the shop.
/// </summary>
public partial class ConnectionController
{
	/// <summary>
	/// The secondary menu's collection and shop panels.
	/// </summary>
	private static void CollectionScreens(MenuScreens screens, GameObject secondary)
	{
	}
}
