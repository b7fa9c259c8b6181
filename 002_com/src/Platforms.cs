using UnityEngine;

/// <summary>
/// The platform the game runs on, as the statistics log and the debug keys name it.
/// </summary>
public static class Platforms {
	/// <summary>
	/// Read from the running player; web and standalone players count as their debug kind in a
	/// development build.
	/// </summary>
	public static Platform platform {
		get {
			switch (Application.platform) {
			case RuntimePlatform.IPhonePlayer:
				return Platform.iPhone;
			case RuntimePlatform.Android:
				return Platform.Android;
			case RuntimePlatform.FlashPlayer:
				return Platform.FlashPlayer;
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
				return Debug.isDebugBuild ? Platform.WebPlayerDebug : Platform.WebPlayer;
			default:
				return Debug.isDebugBuild ? Platform.StandaloneDebug : Platform.Standalone;
			}
		}
	}
}
