/*
 * UI effect triggers with fixed values from OnEnable = 0 to OnAction = 4.
 */
namespace com.fenbenix.td.core
{
	[System.Serializable]
	public enum UIFXEvents
	{
		OnEnable = 0,
		OnDisable = 1,
		OnClick = 2,
		OnHover = 3,
		OnAction = 4
	}
}
