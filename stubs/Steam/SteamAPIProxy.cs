// Stand-in for SteamAPIProxy, the game's bridge to the Steam client (a sign-in and store service): not rebuilt; no client runs, so no user is signed in, no client language is set and nothing is preordered.
using UnityEngine;

public class SteamAPIProxy
{
	public enum AvatarSizes { Small, Medium, Large }

	static readonly SteamAPIProxy instance = new SteamAPIProxy();
	bool shutDown;

	/// The proxy itself exists (its callers use it at once); after Shutdown it is gone, as its callers expect.
	public static SteamAPIProxy Instance { get { return instance.shutDown ? null : instance; } }

	public string GetUserName() { return null; }
	public string GetSessionToken() { return null; }
	public string GetCurrentLanguage() { return null; }
	public Texture2D GetCurrentUserAvatar(AvatarSizes size) { return null; }
	public bool IsPreordered() { return false; }
	public void Shutdown() { shutDown = true; }
}
