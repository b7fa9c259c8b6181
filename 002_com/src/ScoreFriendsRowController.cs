/*
 * Fills one leaderboard row from a PlayerScorePosition. Awake caches the labels, crown and
 * background sprites by child name and hides the share button. InitRow then writes the place,
 * name, formatted score and avatar, highlights the player's own row and reveals its share button,
 * and shows a crown for the top three places.
 */
using UnityEngine;
using com.fenbenix.td.transaction;

public class ScoreFriendsRowController : MonoBehaviour {
	
	UILabel placeLabel;
	UILabel nameLabel;
	UILabel scoreLabel;
	UISlicedSprite bg1;
	UISlicedSprite bg2;
	UISlicedSprite bg3;
	UISprite crownSprite;
	public string avatarUrl;

	public ShareSocialController shareSocialButtonController;
	public UITexture avatarSprite;

	void Awake() {
		var child = transform.FindChild("PlaceLabel");
		if (child != null) {
			placeLabel = child.GetComponent<UILabel>();
		}
		child = transform.FindChild("NameLabel");
		if (child != null) {
			nameLabel = child.GetComponent<UILabel>();
		}
		child = transform.FindChild("ScoreLabel");
		if (child != null) {
			scoreLabel = child.GetComponent<UILabel>();
		}
		child = transform.FindChild("CrownSprite");
		if (child != null) {
			crownSprite = child.GetComponent<UISprite>();
		}

		child = transform.FindChild("Bg1");
		if (child != null) {
			bg1 = child.GetComponent<UISlicedSprite>();
		}
		child = transform.FindChild("Bg2");
		if (child != null) {
			bg2 = child.GetComponent<UISlicedSprite>();
		}
		child = transform.FindChild("Bg3");
		if (child != null) {
			bg3 = child.GetComponent<UISlicedSprite>();
		}
		
		// The share button stays hidden unless InitRow finds the player's own id.
		shareSocialButtonController.gameObject.transform.localScale = Vector3.zero;
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// A component not found in Awake stays null, so every named child must exist before InitRow
	/// runs. Highlighting is only ever switched on, which suits rows that are created fresh for
	/// each page.
	/// </summary>
	public void InitRow(PlayerScorePosition friendInfo) {
		placeLabel.text = friendInfo.position.ToString();
		nameLabel.text = friendInfo.name;
		scoreLabel.text = friendInfo.score.ToString("#,##0");
		avatarSprite.material = ResourceManager.Instance.GetAvatarMaterial(friendInfo.id, friendInfo.avatarURL);

		if (friendInfo.id == ProfileManager.Instance.Profile.Id) {
			bg1.spriteName = "tFieldLight";
			bg2.spriteName = "tFieldLight";
			bg3.spriteName = "tFieldLight";
			
			shareSocialButtonController.gameObject.transform.localScale = Vector3.one;
		}

		
		// Places 1 to 3 get a crown sprite at its native pixel size, and higher places collapse it
		// to zero scale. Values below 1 also take this branch and keep the prefab's sprite.
		if (friendInfo.position < 4) {
			switch(friendInfo.position) {
			case 1:
				crownSprite.spriteName = "gold_crown";
				break;
			case 2:
				crownSprite.spriteName = "silver_crown";
				break;
			case 3:
				crownSprite.spriteName = "bronze_crown";
				break;
			default:
				break;
			}
			crownSprite.MakePixelPerfect();
		} else {
			crownSprite.transform.localScale = Vector3.zero;
		}
	}
}
