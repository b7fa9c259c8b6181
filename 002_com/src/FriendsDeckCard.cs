/*
 * Represents one friend card in a deck. Awake looks up the prize field, name labels and background
 * among the card's named children. InitCard fills the avatar, shortened name, place and medal
 * sprite from a leaderboard entry, and SetState switches the checkbox, collider and prize display
 * for each card state. OnCardClick turns the checkbox state into Selected or Deselected, except in
 * states that block clicks.
 */
using System;
using System.Linq;
using UnityEngine;
using com.fenbenix.td.transaction;

//it defines the way Card will work
public class FriendsDeckCard : MonoBehaviour
{
	/// <summary>
	/// Serialized so it can be set in the Inspector; SetState compares against it and does nothing
	/// when the state is unchanged.
	/// </summary>
	[SerializeField]
	private StateEnumFriends _currentState;
	
	private BoxCollider _eventCollider;

	public UISlicedSprite  mineSprite;
	public UISprite firstSprite;
	public UISprite secondSprite;
	public UISprite thirdSprite;
	public UITexture iconTexture;

	private UICheckbox _cardButton;


	private IconTextFieldController _prizeTextField;// contains icon, label
	private UILabel _friendName;
	private GameObject _prizeObject;

	private UILabel _nameLabel;
	private UISprite _nameBg;
	private UILabel _secondLabel;

	public PlayerScorePosition cardPlayer;


	[HideInInspector]
	public bool IsSelected
	{
		get
		{
			return (_cardButton != null && _cardButton.isChecked) ? true : false;
		}
	}
	
	public StateEnumFriends currentState
	{
		get
		{
			return _currentState;
		}
	}
	public UICheckbox CardButton
	{
		get
		{
			return _cardButton;
		}
	}

	public void Awake()
	{
		if (iconTexture == null)
		{
			iconTexture = this.GetComponentInChildren<UITexture>();
		}

		// Children are found by name: Prize, Label, LabelBg and SecondLabel. A missing child
		// leaves its field null, which the show methods check.
		Transform trn = this.transform.Find ("Prize");

		if (null != trn)
		{
			_prizeObject = trn.gameObject;
		}

		if (null != trn)
		{
			_prizeTextField = trn.GetComponentInChildren<IconTextFieldController> ();
		}
		trn = this.transform.Find("Label");
		if(null != trn)
		{
			_friendName = trn.GetComponent<UILabel>();
		}
		_cardButton = GetComponent<UICheckbox>();
		_eventCollider = GetComponent<BoxCollider>();


		// The Label child backs both _friendName and _nameLabel.
		trn = this.transform.Find ("Label");
		if (null != trn)
		{
			_nameLabel = trn.GetComponent<UILabel> ();
		}

		trn = this.transform.Find ("LabelBg");
		if (null != trn)
		{
			_nameBg = trn.GetComponent<UISprite> ();
		}

		trn = this.transform.Find ("SecondLabel");

		if (null != trn) 
		{
			_secondLabel = trn.GetComponent<UILabel> ();
		}
	}

	public void ShowPrize(bool show)
	{
		if (null != _prizeObject) 
		{
			_prizeObject.SetActiveRecursively (show);
		}
	}

	public void ShowName(bool show)
	{
		if (null != _nameLabel) 
		{
			_nameLabel.enabled = show;
		}
		
		if (null != _nameBg) 
		{
			_nameBg.enabled = show;
		}
	}

	/// <summary>
	/// Splits the name at its last space into two lines, so First Last becomes First above Last,
	/// and clears the main name label. A name with no space after its first character is left as it
	/// is.
	/// </summary>
	public void ShowInviteFriendName()
	{
		if (null != _secondLabel) 
		{
			int lastBlankSpace = cardPlayer.name.LastIndexOf(" ");
			
			if (lastBlankSpace > 0)
			{
				_secondLabel.text = cardPlayer.name.Substring(0, lastBlankSpace) + "\n" + cardPlayer.name.Substring(lastBlankSpace + 1);
				_friendName.text = string.Empty;
			}
		}
	}

	public void InitCard(PlayerScorePosition cardItem)
	{
		cardPlayer = cardItem;
		// Texture
		if (cardItem != null) 
		{
			this.iconTexture.material = ResourceManager.Instance.GetAvatarMaterial(cardItem.id, cardItem.avatarURL);
		} 
		else 
		{
			this.iconTexture.material = ResourceManager.Instance.GetDefaultAvatarMaterial();
			return;
		}
		if ((null != _friendName) && (_friendName.gameObject.active))
		{
			string splitterString = string.Empty;
			// Names longer than 11 characters are cut at the last space if it falls before index
			// 11, otherwise at 11 characters; Abcdefgh Ijklmno becomes Abcdefgh.
			if(cardItem.name.Length > 11)
			{
				int lastBlankSpace = cardItem.name.LastIndexOf(" ");
					if(lastBlankSpace > 0 & lastBlankSpace < 11)
					  {
					splitterString = cardItem.name.Substring(0, cardItem.name.LastIndexOf(" "));
					}
				else
				{
					splitterString = cardItem.name.Substring(0, 11);
				}
				_friendName.text = splitterString;
			}
			else
			{
				_friendName.text = cardItem.name;
			}
		}

		if ((null != _prizeTextField) && (_prizeTextField.gameObject.active))
		{
			_prizeTextField.label.text = cardItem.position.ToString();
		}

		// Places 1 to 3 also get their medal sprite through the state overload.
		if (cardItem.position == 1) 
		{
			this.InitCard(cardItem, StateEnumFriends.First);
		} 
		else if (cardItem.position == 2) 
		{
			this.InitCard(cardItem, StateEnumFriends.Second);
		} 
		else if (cardItem.position == 3) 
		{
			this.InitCard(cardItem, StateEnumFriends.Third);
		}

		// The object name puts one 9 per extra digit before the place, so 7 stays 7, 42 becomes
		// 942 and 123 becomes 99123. Compared as strings, the names then sort by digit count
		// first.
		this.gameObject.name = string.Empty;

		for (int countOfZero = cardItem.position ; countOfZero > 9 ; countOfZero/=10)
		{
			this.gameObject.name += "9";
		}
		this.gameObject.name += cardItem.position.ToString();
	}
	
	public void InitCard(PlayerScorePosition cardItem, StateEnumFriends cardState)
	{
		// Mine enables the marker and calls the one-argument InitCard, which comes back here only
		// with First, Second or Third.
		switch (cardState)
		{
		case StateEnumFriends.Mine:
			mineSprite.enabled = true;
			this.SetState(StateEnumFriends.Mine);
			this.InitCard(cardItem);
			break;
		case StateEnumFriends.Invite:
			_friendName.text = "Invite friend";
			_prizeTextField.label.text = string.Empty;
			break;
		case StateEnumFriends.First:
			firstSprite.enabled = true;
			_prizeTextField.label.text = "1";
			break;
		case StateEnumFriends.Second:
			secondSprite.enabled = true;
			_prizeTextField.label.text = "2";
			break;
		case StateEnumFriends.Third:
			thirdSprite.enabled = true;
			_prizeTextField.label.text = "3";
		break;
		}
	}
	
	public void OnCardClick(GameObject go)
	{
		// An unchecked card becomes Deselected only from a state that accepts clicks.
		if (_cardButton != null && _cardButton.isChecked)
		{
			this.SetState(StateEnumFriends.Selected);
		}
		else if (_cardButton != null &&	!_cardButton.isChecked && _currentState != StateEnumFriends.Blocked && _currentState != StateEnumFriends.Locked && _currentState != StateEnumFriends.Blank && _currentState != StateEnumFriends.Cooldown)
		{
			this.SetState(StateEnumFriends.Deselected);
		}
	}
	
	public void OnCardPress(GameObject go, bool isPressed)
	{
		// no press logic
	}

	public void SetState(StateEnumFriends newState)
	{
		// Setting the same state again does nothing. States without a case, such as Selected and
		// Deselected, are only recorded.
		if (_currentState == newState)
			return;
		
		switch (newState)
		{
		case StateEnumFriends.Blank:
			_cardButton.isChecked = false;
			_eventCollider.enabled = false;
			
			_prizeTextField.Show(false);
			break;
		case StateEnumFriends.FreeBlank:
			_eventCollider.enabled = true;
			_prizeTextField.Show(false);
			break;
		case StateEnumFriends.Normal:
			_cardButton.isChecked = false;
			_prizeTextField.Show(true);
			_eventCollider.enabled = true;
			break;
		case StateEnumFriends.Blocked:
			_cardButton.isChecked = false;
			_eventCollider.enabled = false;
			break;
		case StateEnumFriends.Locked:
			_cardButton.isChecked = false;
			_eventCollider.enabled = false;
			_prizeTextField.Show(false);
			break;
		case StateEnumFriends.Disabled:
			_cardButton.isChecked = false;
			_eventCollider.enabled = false;
			_prizeTextField.label.color = Color.red;
			break;
		case StateEnumFriends.Cooldown:
			_eventCollider.enabled = false;
			_prizeTextField.Show(false);
			break;
		}
		_currentState = newState;
	}
}
