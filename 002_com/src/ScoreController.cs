/*
 * Drives the score panel, which has a friends tab, a world tab and a maps tab backed by
 * MapScoreController. It reacts to the panel controller's events. On start it clears labels,
 * computes page counts, fills both tabs and requests the world leaderboard, replacing a one-entry
 * placeholder when the request succeeds. On activation from level select it jumps the maps tab to
 * the selected level, and on deactivation it resets pages and rows and parks the panel off-screen.
 * Page methods rebuild up to eight rows from the cached arrays and hide the grid, and the shared
 * RepositionDelay countdown in Update shows and lays it out again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using com.fenbenix.td.model;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;

/// <summary>
/// Plain data holder with public fields and no behaviour of its own.
/// </summary>
public class Friend {
	public string str;
	
	public string name;
	public int points;
	public int place;
}
public class ScoreController : MonoBehaviour {
	
	public UIGrid FriendsGridPanel;
	public UIGrid WorldGridPanel;
	public GameObject FriendsRowPrefab;


	public UILabel FriendsTotalLabel;
	public UILabel FriendsBonusLabel;
	public UILabel FriendsPlaceLabel;
	public UILabel FriendsScoreLabel;


	public UILabel WorldPlaceLabel;
	public UILabel WorldScoreLabel;

	public UIPanelController uiPanelController;

	public UIImageCheckbox friendsTab;
	public UIImageCheckbox mapsTab;
	public LevelInfoController levelInfoController;
	public MapScoreController mapScoreController;

	List<Transform> friendsGridList = new List<Transform>();
	List<Transform> worldGridList = new List<Transform>();


	/// <summary>
	/// Page arrows are shown or hidden through their scale. MapScoreController also sets prevMap
	/// and nextMap.
	/// </summary>
	public GameObject prevFiends;
	public GameObject nextFiends;
	public GameObject prevWorld;
	public GameObject nextWorld;
	public GameObject prevMap;
	public GameObject nextMap;

	int currentFriendPage;
	int currentWorldPage;
	
	int totalFriendPages;
	int totalWorldPages;

	PlayerScorePosition[] _friendLeaderboard;
	PlayerScorePosition[] _worldLeaderboard;
	/// <summary>
	/// Frames until both grids are reactivated and repositioned. Both tabs share this one
	/// countdown, so whichever page method runs last decides it.
	/// </summary>
	float RepositionDelay = 10;

	/// <summary>
	/// Frames until the panel returns to the origin after OnActivated. It starts at 0, so the first
	/// Update steps it to -1 and nothing happens until OnActivated sets it.
	/// </summary>
	int showMapDelay = 0;

	/// <summary>
	/// Rows per page. Page counts and index ranges are derived from these values.
	/// </summary>
	int friendPerPage = 8;
	int worldPerPage = 8;
	
	void Awake() {
		// All panel lifecycle work happens in these three handlers, so uiPanelController must be
		// assigned before Awake runs.
		uiPanelController.EventStartActivating += new System.EventHandler(OnStartActivating);
		uiPanelController.EventActivated += new System.EventHandler(OnActivated);
		uiPanelController.EventDeactivated += new System.EventHandler(OnDeactivated);
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if ((RepositionDelay -= 1) == 0) {
			FriendsGridPanel.Reposition();
			
			WorldGridPanel.gameObject.SetActiveRecursively(true);
			FriendsGridPanel.gameObject.SetActiveRecursively(true);

			if (WorldGridPanel != null) {
				WorldGridPanel.Reposition();
			}
		}

		if ((showMapDelay -= 1) == 0) {
			gameObject.transform.localPosition = new Vector3(0, 0, 0);
		}

	}
	
	void OnStartActivating(object sender, EventArgs e) {
		FriendsTotalLabel.text = string.Empty;
		FriendsBonusLabel.text = string.Empty;
		FriendsPlaceLabel.text = string.Empty;
		FriendsScoreLabel.text = string.Empty;
		
		FriendsGridPanel.gameObject.SetActiveRecursively(false);
		RepositionDelay = 10;

		// The panel is parked 10000 units up. When returning from level select it stays there
		// until showMapDelay brings it back.
		this.gameObject.transform.localPosition = new Vector3(0, 10000, 0);
		if ((sender as UIPanelController).backPanelName != "LevelSelectPanel") {
			this.gameObject.transform.localPosition = new Vector3(0, 0, 0);
		}

		// Until the server leaderboard arrives, the world tab shows only the player at place 1, so
		// ShowWorldPage can find the player's entry.
		var personalRecord = new PlayerScorePosition(ProfileManager.Instance.Profile);
		personalRecord.score = ProfileManager.Instance.Profile.Score;
		personalRecord.position = 1;

		_worldLeaderboard = new[] {personalRecord};


		_friendLeaderboard = ProfileManager.Instance.Profile.GetFriendLeaderboard();

		// Ceiling division done with floats. Example: 17 entries give 2.125, floored to 2, and the
		// remainder raises it to 3 pages; an empty array gives 0.
		totalFriendPages = Mathf.FloorToInt((float)_friendLeaderboard.Length / (float)friendPerPage);
		if ((float)_friendLeaderboard.Length / (float)friendPerPage - totalFriendPages > 0) {
			totalFriendPages++;
		}

		totalWorldPages = Mathf.FloorToInt((float)_worldLeaderboard.Length / (float)worldPerPage);
		if ((float)_worldLeaderboard.Length / (float)worldPerPage - totalWorldPages > 0) {
			totalWorldPages++;
		}

		// Friends are filled first, so the RepositionDelay of 3 set by ShowWorldPage replaces the
		// 30 set by ShowFriendsPage.
		InitFriendsTab();
		InitWorldTab();

		// Offline, the request is sent only when a sync manager exists and can sync; online it is
		// always sent.
		if (TransactionManager.Instance.IsOffline) {
			if (SyncManager.Instance != null && SyncManager.Instance.CanSync) {
				ProfileManager.Instance.GetLeaderboard().Done += new TransactionDelegate(GetLeaderboard_Done);
			}
		} else {
			ProfileManager.Instance.GetLeaderboard().Done += new TransactionDelegate(GetLeaderboard_Done);
		}
	}

	void GetLeaderboard_Done(ITransaction sender) {
		// A failed request, a panel that became inactive meanwhile, or an empty result leaves the
		// current world array in place.
		if (sender.Error != null) {
			return;
		}
		if (!gameObject.active) {
			return;
		}

		var worldLeaderboard = (sender.GetResult() as LeaderboardActionResult).Return;

		if (worldLeaderboard != null && worldLeaderboard.Length > 0) {
			_worldLeaderboard = worldLeaderboard;

			totalWorldPages = Mathf.FloorToInt((float)_worldLeaderboard.Length / (float)worldPerPage);
			if ((float)_worldLeaderboard.Length / (float)worldPerPage - totalWorldPages > 0) {
				totalWorldPages++;
			}
			// The new array may have a different length, so the world tab returns to its first
			// page.
			currentWorldPage = 0;
			InitWorldTab();
		}
	}
	
	void OnActivated(object sender, EventArgs e) {
		if (sender is UIPanelController && (sender as UIPanelController).backPanelName == "LevelSelectPanel") {
			// Level index minus one becomes the position in mapKeys, so a level with index 1 is
			// map 0. Clearing isInited makes MapScoreController.Update rebuild mapKeys and show
			// that map again.
			mapScoreController.currentMap = levelInfoController.LevelStatistic.LevelSL.index - 1;
			mapScoreController.isInited = false;
			mapScoreController.ShowMap(levelInfoController.LevelStatistic.LevelKey);
			mapsTab.SetState(true);
			// Keeps the panel off-screen for 15 frames while the maps tab settles.
			showMapDelay = 15;
		}
	}

	void OnDeactivated(object sender, EventArgs e) {		
		currentFriendPage = 0;
		currentWorldPage = 0;

		mapScoreController.currentMap = 0;
		mapScoreController.isInited = false;

		// Friend rows are destroyed here, while world rows are replaced at the next ShowWorldPage.
		foreach(Transform child in FriendsGridPanel.transform){
			Destroy(child.gameObject);
		}
		friendsTab.SetState(true);
		
		this.gameObject.transform.localPosition = new Vector3(0, 10000, 0);
		
		RepositionDelay = 10;
	}

	public void InitFriendsTab() {
		var root = FriendsGridPanel.transform;
		for (var i = 0; i < root.childCount; i++) {
			var child = root.GetChild(i);
			if (child) {
				friendsGridList.Add(child);
			}
		}
		
		FriendsTotalLabel.text = (_friendLeaderboard.Length - 1).ToString();
		FriendsBonusLabel.text = 1285.ToString("#,##0");
		// The place label is filled in by ShowFriendsPage.
		FriendsPlaceLabel.text = string.Empty;
		FriendsScoreLabel.text = ProfileManager.Instance.Profile.Score.ToString("#,##0");

		ShowFriendsPage(currentFriendPage);
	}

	public void InitWorldTab() {
		if (WorldGridPanel != null) {
			var root = WorldGridPanel.transform;
			for (var i = 0; i < root.childCount; i++) {
				var child = root.GetChild(i);
				if (child) {
					worldGridList.Add(child);
				}
			}

			WorldPlaceLabel.text = string.Empty;
			WorldScoreLabel.text = ProfileManager.Instance.Profile.Score.ToString("#,##0");

			ShowWorldPage(currentWorldPage);
		}
	}

	public void FriendsShowPrevPage(GameObject go) {
		if (currentFriendPage > 0) {
			currentFriendPage--;

			ShowFriendsPage(currentFriendPage);
		}
	}
	
	public void FriendsShowNextPage() {
		if (currentFriendPage < totalFriendPages - 1) {
			currentFriendPage++;
			
			ShowFriendsPage(currentFriendPage);
		}
	}
	
	public void WorldShowPrevPage() {
		if (currentWorldPage > 0) {
			currentWorldPage--;
			
			ShowWorldPage(currentWorldPage);
		}
	}
	
	public void WorldShowNextPage() {
		if (currentWorldPage < totalWorldPages - 1) {
			currentWorldPage++;
			
			ShowWorldPage(currentWorldPage);
		}
	}
	
	/// <summary>
	/// Shows indices from page*8 up to, but not including, page*8+8, clipped at the array end. With
	/// 17 entries, page 2 shows only index 16.
	/// </summary>
	public void ShowFriendsPage(int page) {
		int minIndex = page * friendPerPage;
		var maxIndex = minIndex + friendPerPage;

		if (page > 0) {
			prevFiends.transform.localScale = Vector3.one;
		} else {
			prevFiends.transform.localScale = Vector3.zero;
		}

		if (page < totalFriendPages - 1) {
			nextFiends.transform.localScale = Vector3.one;
		} else {
			nextFiends.transform.localScale = Vector3.zero;
		}

		// Old rows disappear at the end of the frame, after the new rows below have been added.
		foreach(Transform child in FriendsGridPanel.transform){
			Destroy(child.gameObject);
		}
		FriendsGridPanel.repositionNow = true;
		
		// First throws InvalidOperationException if the player's id is missing, so the friend
		// leaderboard must contain the player.
		var place = _friendLeaderboard.First(p => p.id == ProfileManager.Instance.Profile.Id).position;
		FriendsPlaceLabel.text = Localization.instance.Get("#YOUR_PLACE")+" [feff83]" + place.ToString();

		for(var i=minIndex; i<maxIndex && i<_friendLeaderboard.Length; i++){
			var friend = _friendLeaderboard[i];
			
			var go = (GameObject)Instantiate(FriendsRowPrefab, 
			                             Vector3.zero,
			                             Quaternion.identity);

			
			var friendsRow = go.GetComponentInChildren<ScoreFriendsRowController>();
			friendsRow.transform.parent = FriendsGridPanel.transform;
			friendsRow.transform.localPosition = Vector3.zero;
			friendsRow.transform.localScale = Vector3.one;

			if (friend.id == ProfileManager.Instance.Profile.Id) {
				friendsRow.shareSocialButtonController.iconId = "pwd";
				// When the player is not last, the share text names the entry directly below. A
				// zero score or last place uses the position-only message.
				if (friend.score > 0 && i < _friendLeaderboard.Length - 1) {
					friendsRow.shareSocialButtonController.shareTextMessage = string.Format(Localization.instance.Get("#SHARE_FRIENDS_SCORE"),  _friendLeaderboard[i + 1].name, friend.position.ToString());
				} else {
					friendsRow.shareSocialButtonController.shareTextMessage = string.Format(Localization.instance.Get("#SHARE_FRIENDS_SCORE2"), friend.position.ToString());
				}
				
			}

			friendsRow.InitRow(friend);
		}
		// Hidden while the rows settle. Update reactivates it when RepositionDelay reaches 0, 30
		// frames later unless a later page method shortens the countdown.
		FriendsGridPanel.gameObject.SetActiveRecursively(false);
		RepositionDelay = 30;
	}

	/// <summary>
	/// Same paging as ShowFriendsPage, over the world array. With only the placeholder there is one
	/// page, holding the player alone.
	/// </summary>
	public void ShowWorldPage(int page) {
		int minIndex = page * worldPerPage;
		var maxIndex = minIndex + worldPerPage;

		if (page > 0) {
			prevWorld.transform.localScale = Vector3.one;
		} else {
			prevWorld.transform.localScale = Vector3.zero;
		}

		if (page < totalWorldPages - 1) {
			nextWorld.transform.localScale = Vector3.one;
		} else {
			nextWorld.transform.localScale = Vector3.zero;
		}

		foreach(Transform child in WorldGridPanel.transform){
			Destroy(child.gameObject);
		}
		
		var place = _worldLeaderboard.First(p => p.id == ProfileManager.Instance.Profile.Id).position;
		WorldPlaceLabel.text = Localization.instance.Get("#YOUR_PLACE")+" [feff83]" + place.ToString();

		for(var i = minIndex; i < maxIndex && i < _worldLeaderboard.Length; i++){
			var friend = _worldLeaderboard[i];
		
			var go = (GameObject)Instantiate(FriendsRowPrefab, 
			                             Vector3.zero,
			                             Quaternion.identity);

			var friendsRow = go.GetComponentInChildren<ScoreFriendsRowController>();
			friendsRow.transform.parent = WorldGridPanel.transform;
			friendsRow.transform.localPosition = Vector3.zero;
			friendsRow.transform.localScale = Vector3.one;
		
			// Only the player's own row gets the world share message, formatted with its position.
			if (friend.id == ProfileManager.Instance.Profile.Id) {
				friendsRow.shareSocialButtonController.iconId = "pwd";
				friendsRow.shareSocialButtonController.shareTextMessage = string.Format(Localization.instance.Get("#SHARE_WORLD_SCORE"), friend.position.ToString());
			}

			friendsRow.InitRow(friend);
		}

		RepositionDelay = 3;
		WorldGridPanel.gameObject.SetActiveRecursively(false);
	}
}
