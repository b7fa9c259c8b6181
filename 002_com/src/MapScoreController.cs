/*
 * Shows a per-map leaderboard. The story levels from the player's profile are sorted by level
 * index into mapKeys, and currentMap picks the map on display. ShowMap fills the normal-mode grid
 * through InitGrid, sets the level picture and localized title, and hides ScoreController's
 * previous or next arrow at either end of the list. InitGrid rebuilds the grid rows and hides the
 * grid, and Update counts RepositionDelay down once per frame so the grids are shown and laid out
 * again a few frames later. ScoreController resets currentMap and isInited so that Update rebuilds
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.fenbenix.td.model;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;

public class MapScoreController : MonoBehaviour {

	public UIGrid NormalGridPanel;
	public UIGrid HeroicGridPanel;
	public UIGrid RushGridPanel;
	public UIGrid PortalGridPanel;
	public UISprite LevelSprite;
	public UILabel LevelLabel;
	public ScoreController scoreController;
	LevelStatistic _currentLevelStat;
	public GameObject MapScorePrefab;
	/// <summary>
	/// Level keys in ascending level index order, rebuilt by Update whenever isInited is false and
	/// indexed by currentMap.
	/// </summary>
	public List<string> mapKeys = new List<string>();
	public bool isInited = false;
	public int currentMap = 0;
	/// <summary>
	/// Frames left until the grids are reactivated and repositioned. Only the exact step to zero
	/// triggers it, so after firing it stays negative until InitGrid sets it again.
	/// </summary>
	float RepositionDelay = 0;
	
	void Awake () {
	}
	
	// Update is called once per frame
	void Update () {
		if (!isInited && this.gameObject.active) {
			// Rebuilt on every uninitialized frame. Indexing with currentMap throws if it lies
			// outside the list, for example when the profile has no story levels.
			mapKeys = ProfileManager.Instance.Profile.StoryLevels.Values.OrderBy(ls => ls.LevelSL.index).Select(ls => ls.LevelKey).ToList();
			ShowMap(mapKeys[currentMap]);
		}

		// Example: InitGrid sets 3, so the third following Update reaches 0 and re-enables the
		// grid.
		if ((RepositionDelay -= 1) == 0) {
			NormalGridPanel.gameObject.SetActiveRecursively(true);

			NormalGridPanel.Reposition();
			HeroicGridPanel.Reposition();
			RushGridPanel.Reposition();
			PortalGridPanel.Reposition();
		}
	}
	
	public void ShowMap(string mapKey) {
		// While the object is inactive nothing changes and isInited stays false, so Update tries
		// again once the object is active.
		if (this.gameObject.active) {
			InitGrid(NormalGridPanel, mapKey, GameModes.Normal);
			
			var levelStat = ProfileManager.Instance.Profile.GetLevelStatistic(mapKey, GameModes.Normal);

			if (levelStat != null) {
				LevelSprite.spriteName = levelStat.LevelSL.sceneName;
			} else {
				LevelSprite.spriteName = mapKey;
			}
			// Without a statistic for this key, the key itself is used as the sprite name and,
			// uppercased, as the localization key.
			LevelLabel.text = Localization.instance.Get(levelStat != null ? levelStat.LevelSL.name.ToUpper() : mapKey.ToUpper());
			
			isInited = true;

			// Arrows are hidden by zero scale rather than deactivated. With five maps, index 0
			// hides prev and index 4 hides next.
			if (currentMap == 0) {
				scoreController.prevMap.transform.localScale = Vector3.zero;
			} else {
				scoreController.prevMap.transform.localScale = Vector3.one;
			}
			
			if (currentMap == mapKeys.Count - 1) {
				scoreController.nextMap.transform.localScale = Vector3.zero;
			} else {
				scoreController.nextMap.transform.localScale = Vector3.one;
			}
		}
	}
	
	public void InitGrid(UIGrid grid, string mapKey, GameModes mode) {
		var _worldLeaderboard = ProfileManager.Instance.Profile.GetFriendLeaderboardInStoryLevel(mapKey, mode, 4);
		var root = grid.transform;
		var worldGridList = new List<Transform>();
		
		// Destroy takes effect at the end of the frame, so the old rows still count as children in
		// the loop below.
		foreach(Transform child in grid.transform){
			Destroy(child.gameObject);
		}
		
		for (var i = 0; i < root.childCount; i++) {
			var child = root.GetChild(i);
			if (child) {
				worldGridList.Add(child);
			}
		}
		
		for(var i=0; i<_worldLeaderboard.Length; i++){
			// Entries with a zero score get no row, so the grid may show fewer rows than the
			// number of entries returned.
			if(_worldLeaderboard[i].score != 0){
				var go = (GameObject)Instantiate(MapScorePrefab, Vector3.zero, Quaternion.identity);
				go.GetComponentInChildren<UIPanel>().transform.parent = grid.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				var t = go.transform;
				
				var trans = t.FindChild("Bg1");
				if (trans != null) {
					var spriteBg = trans.GetComponent<UISlicedSprite>();
					// The player's own entry gets the lighter field sprite on each background that
					// exists.
					if (_worldLeaderboard[i].id == ProfileManager.Instance.Profile.Id) {
						spriteBg.spriteName = "tFieldLight";
					}
					else {
						spriteBg.spriteName = "tField";
					}
				}
				trans = t.FindChild("Bg2");
				if (trans != null) {
					var spriteBg = trans.GetComponent<UISlicedSprite>();
					if (_worldLeaderboard[i].id == ProfileManager.Instance.Profile.Id) {
						spriteBg.spriteName = "tFieldLight";
					}
					else {
						spriteBg.spriteName = "tField";
					}
				}
				trans = t.FindChild("Bg3");
				if (trans != null) {
					var spriteBg = trans.GetComponent<UISlicedSprite>();
					if (_worldLeaderboard[i].id == ProfileManager.Instance.Profile.Id) {
						spriteBg.spriteName = "tFieldLight";
					}
					else {
						spriteBg.spriteName = "tField";
					}
				}
				
				trans = t.FindChild("PlaceLabel");
				if (trans != null) {
					var label = trans.GetComponent<UILabel>();
					label.text = _worldLeaderboard[i].position.ToString();
				}
				trans = t.FindChild("CrownSprite");
				if (trans != null) {
					var crown = trans.GetComponent<UISprite>();
					switch(_worldLeaderboard[i].position) {
					case 1:
						crown.spriteName = "gold_crown";
						crown.MakePixelPerfect();
						break;
					case 2:
						crown.spriteName = "silver_crown";
						crown.MakePixelPerfect();
						break;
					case 3:
						crown.spriteName = "bronze_crown";
						crown.MakePixelPerfect();
						break;
					default:
						// Places without a crown collapse the crown sprite to zero scale.
						crown.transform.localScale = Vector3.zero;
						break;
					}
				}
				trans = t.FindChild("NameLabel");
				if (trans != null) {
					var label = trans.GetComponent<UILabel>();
					label.text = _worldLeaderboard[i].name;
				}
				trans = t.FindChild("ScoreLabel");
				if (trans != null) {
					var label = trans.GetComponent<UILabel>();
					// Example: 1234567 is shown as 1,234,567.
					label.text = _worldLeaderboard[i].score.ToString("#,##0");
				}
				trans = t.FindChild("CardSprite");
				if (trans != null) {
					var sprite = trans.GetComponent<UITexture>();
					sprite.material = ResourceManager.Instance.GetAvatarMaterial(_worldLeaderboard[i].id, _worldLeaderboard[i].avatarURL);
				}
			}
		}
		
		// The grid stays hidden while the new rows settle. Update reactivates it and repositions
		// all four grids three frames later.
		RepositionDelay = 3;	
		NormalGridPanel.gameObject.SetActiveRecursively(false);
	}

	/// <summary>
	/// The page buttons move one map in either direction and do nothing at the ends of mapKeys.
	/// </summary>
	public void ShowPrevPage() {
		if (currentMap > 0) {
			currentMap--;
			ShowMap(mapKeys[currentMap]);
		}
	}

	public void ShowNextPage() {
		if (currentMap < mapKeys.Count - 1) {
			currentMap++;
			ShowMap(mapKeys[currentMap]);
		}
	}
}
