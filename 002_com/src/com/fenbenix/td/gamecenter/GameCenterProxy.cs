/*
 * Wraps native Game Center calls for the iOS player build and substitutes fixed local values on
 * every other platform. The static methods call native functions bound through
 * DllImport("__Internal") and store their results, the local player and the friend array, on a
 * lazily created singleton. Off iOS the connection and authentication checks return true,
 * authentication fills in a local test player and the friend calls report three preset friends.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using com.fenbenix.td.utils;
using System;

namespace com.fenbenix.td.gamecenter
{
	public class GameCenterProxy
	{
		#region Native Code
		/// <summary>
		/// "__Internal" binds these functions to native code linked into the app binary itself.
		/// </summary>
		[DllImport("__Internal")]
		private static extern void _TDAuthenticateLocalPlayer();
		
		[DllImport("__Internal")]
		private static extern bool _TDisLocalPlayerAuthenticated(ref GCPlayer gcPlayer);
		
		[DllImport("__Internal")]
		private static extern bool _TDRetrieveLocalFriend(ref GCPlayer gcPlayer);
		
		[DllImport("__Internal")]
		private static extern Int32 _TDGetFriendsCount();
		#endregion
		
		private static GameCenterProxy _instance;
		private GCPlayer _localPlayer;
		private List<GCPlayer> _playerFriends;
		
		private GCPlayer[] _localPlayerFriends;
		
		private GameCenterProxy()
		{
		}
		
		private static readonly object _sync = new object();
		
		public static GameCenterProxy Instance
		{
			get {
				// The lock ensures only one instance is created even if two threads read Instance
				// at the same time.
				lock(_sync)
				{
					if (_instance == null)
					{
						_instance = new GameCenterProxy();
					}
					
					return _instance;
				}
			}
			  
		}
		
		public bool CheckInternetConnection()
		{
			// Off iOS the connection is always reported as available.
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				if (Application.internetReachability != NetworkReachability.NotReachable)
				{
					return true;
				}
				return false;
			}
			return true;
		}
		
		public static bool IsLocalPlayerAuthenticated()
		{
			
			
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				GCPlayer gc = new GCPlayer();
				// The native call fills gc by reference; only on success is it stored as the local
				// player.
				if (_TDisLocalPlayerAuthenticated(ref gc))
				{
					Instance.localPlayer = gc;
					return true;
				}
				
				return false;
			}
			
			
			return true;
		}
		
		public static void AuthenticateLocalGKPlayer()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				_TDAuthenticateLocalPlayer();
			}
			else
			{
				// Off iOS a local player is set at once, which matches IsLocalPlayerAuthenticated
				// returning true on those platforms.
				GCPlayer gc = new GCPlayer();
				gc.playerID = "test";
				gc.alias = "MySelf";
				gc.isMe = true;
				Instance.localPlayer = gc;
			}
		}
		
		public static int GetFriendsCount()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return _TDGetFriendsCount();
			}
			//Fake frined array
			return 3;
		}
		
		public static void RetrieveLocalFriends()
		{
			
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				GCPlayer gc = new GCPlayer();
				
				// The array is sized from the native friend count, then filled by calling the
				// native function until it returns false, with a new GCPlayer for each entry.
				GCPlayer[] tempFriends = new GCPlayer[_TDGetFriendsCount()];
				int index = 0;
				while(_TDRetrieveLocalFriend(ref gc))
				{
					tempFriends[index] = gc;
					index++;
					gc = new GCPlayer();
				}
				
				Instance.localPlayerFriends = tempFriends;
				Logger.LogInfo("Retrieved total friends:  " + Instance.localPlayerFriends.Length);
			}
			else
			{
				GCPlayer gc1 = new GCPlayer();
				gc1.alias = "John";
				gc1.playerID = "Tester1ID";
				gc1.isFriend = true;
				
				GCPlayer gc2 = new GCPlayer();
				gc2.alias = "Michael";
				gc2.playerID = "Tester2ID";
				gc2.isFriend = true;
				
				GCPlayer gc3 = new GCPlayer();
				gc3.alias = "Marie";
				gc3.playerID = "Tester3ID";
				gc3.isFriend = true;
				
				// Three preset entries, matching the count GetFriendsCount reports off iOS.
				Instance.localPlayerFriends = new GCPlayer[] {gc1, gc2, gc3};
				
				Logger.LogInfo("Faked total friends:  " + Instance.localPlayerFriends.Length);
			}
		}
		
		#region Properties
		public GCPlayer localPlayer
		{
			get
			{
				return _localPlayer;
			}
			set
			{
				_localPlayer = value;
			}
		}
		
		public List<GCPlayer> playerFriends
		{
			get
			{
				return _playerFriends;
			}
			set
			{
				_playerFriends = value;
			}
		}
		
		public GCPlayer[] localPlayerFriends
		{
			get
			{
				return _localPlayerFriends;
			}
			set
			{
				_localPlayerFriends = value;
			}
		}
		#endregion
		
	}
}
