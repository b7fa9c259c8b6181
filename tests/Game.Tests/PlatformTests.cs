/*
 * Checks platform helpers that run off the device. These are the clipboard round trip, the game
 * center manager the start creates, and the memory manager's object counts. The game center
 * manager signs in a fake local player and retrieves fake friends into the log panel. Each test
 * sets the proxy state it later reads, so a value left by an earlier test cannot pass for the
 * start's work.
 */
using com.fenbenix.td.gamecenter;
using com.fenbenix.td.utils.system;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The platform services that are jobs off the devices: the clipboard, Game Center's fake player
	/// and friends, the memory manager's memory figures and object counts.
	/// </summary>
	public class PlatformTests : EngineFixture
	{
		[Fact]
		public void TheClipboardHelperWritesAndReadsTheSystemCopyBuffer()
		{
			ClipboardHelper.clipBoard = "invite-code";

			Assert.Equal("invite-code", ClipboardHelper.clipBoard);
		}

		[Fact]
		public void OffIPhoneTheStartsGameCenterManagerSignsInTheFakePlayerAndRetrievesItsThreeFakeFriendsIntoTheLogPanel()
		{
			// The player and friends are cleared so the wait below only sees what the boot's
			// manager fills in.
			GameCenterProxy.Instance.localPlayer = new GCPlayer();
			GameCenterProxy.Instance.localPlayerFriends = null;
			SysUtilsProxy.Instance.sysInfo = new TDSysInfo();
			StartTests.Boot();
			Assert.NotNull(Object.FindObjectOfType<GameCenterManager>());
			// The start's MemoryManager read the memory figures as the menu loaded.
			Assert.NotNull(SysUtilsProxy.Instance.sysInfo.memUsed);
			LogPanel log = GameObject.Find("LogPanel").GetComponent<LogPanel>();

			Assert.True(Engine.RunUntil(() => GameCenterProxy.Instance.localPlayerFriends != null, 400), "no friends retrieved");

			Assert.Equal("MySelf", GameCenterProxy.Instance.localPlayer.alias);
			Assert.Equal(new[] { "John", "Michael", "Marie" }, System.Array.ConvertAll(GameCenterProxy.Instance.localPlayerFriends, f => f.alias));
			Assert.Contains("INFO: Local player has been authenticated MySelf\n", log.stringToLog);
			// The log text is matched as a substring. The double space before 3 is part of the
			// logged message.
			Assert.Contains("INFO: Faked total friends:  3\n", log.stringToLog);
		}

		[Fact]
		public void MemoryManagerListsTheCountsOfItsTypesLargestFirst()
		{
			UILabel text = SceneObject<UILabel>("ObjectsCount");
			text.gameObject.AddComponent<UITextList>();
			// Two sphere colliders and one box collider make the largest-first order visible in
			// the expected text.
			for (int i = 0; i < 2; i++) new GameObject("Creep").AddComponent<SphereCollider>();
			new GameObject("Wall").AddComponent<BoxCollider>();
			SceneObject<MemoryManager>("MemoryManager", m => m.objectsCountList = true);

			Assert.True(Engine.RunUntil(() => text.text != "", 130), "no object counts");

			Assert.Equal("UnityEngine.SphereCollider: 2\nUnityEngine.BoxCollider: 1", text.text);
		}
	}
}
