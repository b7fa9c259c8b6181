/*
 * Builds and lays out a horizontal row of friend score cards inside a child UIGrid, sized against
 * a background with edge anchors. InitWithList creates one card per player and then calls
 * UpdateDeck for layout. ClearDeck removes the cards, and PastePlayer inserts a single card by
 * leaderboard position. Both methods leave layout to a later UpdateDeck call. The parent's
 * FriendsPanelController supplies the tween, arrow and scroll state. The two Check methods compare
 * current data with saved snapshots so callers can decide whether to rebuild.
 */
using System.Collections.Generic;
using com.fenbenix.td.transaction;
using UnityEngine;

public class FriendsDeckPanelController : MonoBehaviour 
{
private UIGrid _cardsGrid;
	public int CardsNum;
	private FriendsDeckCard _selectedCard;
	public FriendsDeckCard MineFriendCard;
	public List<FriendsDeckCard> _deckCards;
	public Transform background;
	public Transform leftAnchor;
	public Transform rightAnchor;
	public float CardWidth = 76f;
	public float CardHeight=90f;
	public GameObject deckCardPrefab;
	private FriendsPanelController fpc;
	
	PlayerScorePosition Mine = new PlayerScorePosition();
	public UIButtonWithImageController inviteBtn;
	PlayerScorePosition lastSavedMine = new PlayerScorePosition();

	public void Awake()
	{
		
		_cardsGrid=GetComponentInChildren<UIGrid>();
		
	}

	public PlayerScorePosition GetMine()
	{
		return new PlayerScorePosition(ProfileManager.Instance.Profile);
	}

	public void InitWithList(PlayerScorePosition[] players)
	{
		// When the parent panel is not current, the first mini tween's target is snapped back to
		// its start position before the cards are rebuilt.
		fpc=transform.parent.GetComponent<FriendsPanelController>();
		if (!fpc.pan.IsCurrent)
		{
			if (fpc.miniTween.vector3Tweens[0].target.transform.position != fpc.miniTween.vector3Tweens[0].from)
			{
				fpc.miniTween.vector3Tweens[0].target.transform.position = fpc.miniTween.vector3Tweens[0].@from;
			}
		}
		_deckCards.Clear();
		if (_deckCards==null) _deckCards=new List<FriendsDeckCard>();
			
			foreach (PlayerScorePosition friend in players)
			{
	
				GameObject _go=(GameObject)Instantiate(deckCardPrefab, Vector3.zero, Quaternion.identity);
				FriendsDeckCard _card = _go.GetComponentInChildren<FriendsDeckCard>();
				_card.transform.parent=_cardsGrid.transform;
				_card.transform.localPosition=new Vector3(_deckCards.Count*_cardsGrid.cellWidth,0,0);
				_card.transform.localScale=Vector3.one;
				// The card whose id matches the local profile is initialised in the Mine state.
				if (friend.id == ProfileManager.Instance.Profile.Id)
					_card.InitCard(friend,StateEnumFriends.Mine);
				else
					_card.InitCard(friend);
				_deckCards.Add(_card);
			}
			
			fpc.firstInGrid=0;
			fpc.UpdateArrows();
			UpdateDeck();

	}

	/// <summary>
	/// Counts entries with a score of zero in the profile's friend leaderboard.
	/// </summary>
	int CountZeroFreinds()
	{
		int ii = 0;
		foreach (PlayerScorePosition i in ProfileManager.Instance.Profile.GetFriendLeaderboard())
		{
			if (i.score==0) ii++;
		}

		return ii;
	}
	public void UpdateDeck()
	{
		// Centres the grid on the row and sizes the background to the cards plus 84 units of
		// padding. For example, with 3 cards and cellWidth 80, the grid x is -120+40 = -80, the
		// background width is 324, and the anchors sit at ±162.
		_cardsGrid.transform.localPosition=new Vector3(-1 * _deckCards.Count * _cardsGrid.cellWidth / 2 + _cardsGrid.cellWidth / 2, 5, 0);
		_cardsGrid.Reposition();
		background.localScale=new Vector3(_deckCards.Count * _cardsGrid.cellWidth + (36+24*2),108,0);
		rightAnchor.localPosition = new Vector3(background.localScale.x/2,0,0);
		leftAnchor.localPosition = new Vector3(-1f*rightAnchor.localPosition.x,0,0);


	}
	
	/// <summary>
	/// Returns false when the count differs from LastSortedFriends. Ids and scores are looked up in
	/// separate lists, so a match only needs both values to appear somewhere, not in the same
	/// entry.
	/// </summary>
	public bool CheckFriendsChanges(Dictionary<int, PlayerScorePosition> friends)
	{
		List<string> friendIDs = new List<string>();
		List<int> friendscores = new List<int>();
		if (transform.parent.GetComponent<FriendsPanelController>().LastSortedFriends.Length!=friends.Count)
		{
			return false;
		}
		foreach (PlayerScorePosition friend in transform.parent.GetComponent<FriendsPanelController>().LastSortedFriends)
		{
				friendIDs.Add(friend.id);
				friendscores.Add(friend.score);
		}
		foreach (PlayerScorePosition currentFriend in friends.Values)
		{
			if (!friendIDs.Contains(currentFriend.id) || !friendscores.Contains(currentFriend.score))
				return false; 
		}
		return true;


	}
	
	public bool CheckMineChanges()
	{
		Mine = GetMine();
		if (lastSavedMine==null)
		{
			lastSavedMine=Mine;
			return false;
		}
		// When any of the four fields differs, the new snapshot is saved and false is returned.
		// True means nothing changed.
		if (lastSavedMine.avatarURL != Mine.avatarURL || lastSavedMine.id != Mine.id ||lastSavedMine.name != Mine.name ||lastSavedMine.score != Mine.score)
		{
			lastSavedMine=Mine;
			return false;
		}
		
		return true;
	}
	public void ClearDeck()
	{
		List<GameObject> _childs=new List<GameObject>();
		foreach (Transform child in _cardsGrid.transform)
		{
			_childs.Add(child.gameObject);
		}
		// Children are gathered first so the hierarchy is not altered while it is being iterated.
		// Each child is moved out of the grid before Destroy, because the object only disappears
		// at the end of the frame.
		foreach (GameObject child in _childs)
		{
			child.transform.parent=this.gameObject.transform;
			Destroy(child);
		}

		_deckCards.Clear();
	}

	public void PastePlayer(PlayerScorePosition player2Paste)
	{
		GameObject _go_putPlayer=(GameObject)Instantiate(deckCardPrefab, Vector3.zero, Quaternion.identity);
		FriendsDeckCard card = _go_putPlayer.GetComponentInChildren<FriendsDeckCard>();
		card.transform.parent=_cardsGrid.transform;
		card.transform.localPosition=new Vector3(_deckCards.Count*_cardsGrid.cellWidth,0,0);
		card.transform.localScale=Vector3.one;
		card.InitCard(player2Paste);
		// The insertion index is the number of existing cards with a lower position, so an ordered
		// list stays ordered.
		int index = 0;
		foreach (FriendsDeckCard friend in _deckCards)
		{
			if (friend.cardPlayer.position<player2Paste.position)
				index++;
		}
		_deckCards.Insert(index,card);
	}
}
