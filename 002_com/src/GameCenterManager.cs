/*
 * Runs a three-stage startup every frame: wait for an internet connection, then authenticate the
 * local player, then retrieve friends. Each stage is polled on its own interval, and its waiting
 * flag hands over to the next stage when it succeeds. The internet stage gives up after more than
 * three checks and starts authentication anyway. The friends stage keeps polling every interval
 * for as long as the friend count stays at zero.
 */
using UnityEngine;
using com.fenbenix.td.gamecenter;
using com.fenbenix.td.utils;

public class GameCenterManager : Mediator
{
	private bool _waitingForInternet;
	private bool _waitingForAuth;
	private bool _waitingForFriends;
	
	/// <summary>
	/// Poll intervals in seconds for each stage.
	/// </summary>
	static public float RETRIEVE_FRIENDS_TIMEOUT = 3f;
	static public float PLAYER_AUTH_TIMEOUT = 3f;
	static public float CHECK_INTERNET_TIMEOUT = 2f;
	
	private float _retrieveFriendsTimeout;
	private float _playerAuthTimeout;
	private float _checkInternetTimeout;
	private int _checkInternetTries;
	
	public override void Awake()
	{
		base.Awake();
		_waitingForInternet = true;

	}
	
	public override void Update()
	{
		base.Update();
		if (_waitingForInternet)
		{
			_checkInternetTimeout += Time.deltaTime;
			if (_checkInternetTimeout >= CHECK_INTERNET_TIMEOUT)
			{
				if (GameCenterProxy.Instance.CheckInternetConnection())
				{
					_waitingForInternet = false;
					
					GameCenterProxy.AuthenticateLocalGKPlayer();
					_waitingForAuth = true;
				}
				
				_checkInternetTimeout = 0;
				_checkInternetTries++;
				
			}
			
			// The counter passes 3 after the fourth check, about 8 seconds at the 2-second
			// interval, and authentication then starts without a confirmed connection.
			if (_checkInternetTries > 3)
			{
				_waitingForInternet = false;
				GameCenterProxy.AuthenticateLocalGKPlayer();
				_waitingForAuth = true;
			}
		}
		
		if (_waitingForAuth)
		{
			_playerAuthTimeout += Time.deltaTime;
			if (_playerAuthTimeout >= PLAYER_AUTH_TIMEOUT)
			{
				if (GameCenterProxy.IsLocalPlayerAuthenticated())
				{
					_waitingForAuth = false;
					Logger.LogInfo("Local player has been authenticated " + GameCenterProxy.Instance.localPlayer.alias);
					_waitingForFriends = true;
				}
				
				_playerAuthTimeout = 0;
			}
		}
		
		if (_waitingForFriends)
		{
			_retrieveFriendsTimeout += Time.deltaTime;
			if (_retrieveFriendsTimeout >= RETRIEVE_FRIENDS_TIMEOUT)
			{
				if (GameCenterProxy.GetFriendsCount() > 0)
				{
					_waitingForFriends = false;
					GameCenterProxy.RetrieveLocalFriends();	
				}
				_retrieveFriendsTimeout = 0;
			}
		}
	}
}
