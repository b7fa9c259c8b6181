/*
 * Drives a friends leaderboard panel that moves between closed, minimized and opened states, and
 * shows a deck of friend cards that can slide sideways. Awake builds the deck from a prefab, finds
 * scene controls by name and points slots of the opened tween at them. Start fills the deck and
 * subscribes to profile, friend and menu panel events, and each of these rebuilds the deck or
 * re-runs activation. Change2State plays the mini tween for the closed–minimized step and the
 * opened tween for the minimized–opened step. When closed or opened is requested from the far end,
 * it chains both steps through an AllTweensFinished handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.fenbenix.objectmodel;
using com.fenbenix.td.transaction;

/// <summary>
/// Контроллер панели друзей
/// </summary>
public class FriendsPanelController : BaseMediator
{
  public GameObject friendsPanelPrefab;
  private FriendsDeckPanelController friendsDeckController;

  private FriendsPanelState panState;
  public UIPanelController pan;
  private UICheckbox chekbox;
  private UISprite upArrowCheckbox;
  public UISprite downArrowCheckbox;
  private UILabel labelInTitle;
  public bool activatedTween;
  private UIButtonController slideRightBtn;
  private UIButtonController slideLeftBtn;

  /// <summary>
  /// Leaderboard without the player's own entry. Slide paging indexes into it, and PanelActivate
  /// does nothing while it is empty.
  /// </summary>
  public PlayerScorePosition[] LastSortedFriends = new PlayerScorePosition[0];

  /// <summary>
  /// Index in LastSortedFriends of the leftmost friend in the four-friend window shown while
  /// sliding.
  /// </summary>
  public int firstInGrid;
  /// <summary>
  /// State that PanelActivate restores; Change2State records every opened or minimized target here.
  /// </summary>
  public FriendsPanelState savedState;

  public UITweenContainer miniTween;
  private UITweenContainer openedTween;

  public override void Awake()
  {
    base.Awake();
    friendsDeckController = ((GameObject)Instantiate(friendsPanelPrefab)).GetComponentInChildren<FriendsDeckPanelController>();
    friendsDeckController.transform.parent = transform;
    friendsDeckController.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
    friendsDeckController.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
    pan = GameObject.Find("PlayMenuPanel").GetComponent<UIPanelController>();
    chekbox = GameObject.Find("UpDownButton").GetComponent<UICheckbox>();
    upArrowCheckbox = GameObject.Find("upArrowCheckbox").GetComponent<UISprite>();
    downArrowCheckbox = GameObject.Find("downArrowCheckbox").GetComponent<UISprite>();
    labelInTitle = GameObject.Find("labelInTitle").GetComponent<UILabel>();
    chekbox.eventReceiver = gameObject;
    slideRightBtn = GameObject.Find("SlideRight").GetComponent<UIButtonController>();
    slideRightBtn.Click += SlideRight;
    slideLeftBtn = GameObject.Find("SlideLeft").GetComponent<UIButtonController>();
    slideLeftBtn.Click += SlideLeft;
    openedTween = GetComponent<UITweenContainer>();
    miniTween = GameObject.Find("MiniTweenCont").GetComponent<UITweenContainer>();
    panState = FriendsPanelState.Closed;
    savedState = FriendsPanelState.Opened;
    // Fixed slot indexes: the tween container needs at least nine vector3 tweens and three alpha
    // tweens, and these slots are kept for the deck, the title label and the arrow sprites.
    openedTween.vector3Tweens[3].target = friendsDeckController.gameObject;
    openedTween.vector3Tweens[5].target = labelInTitle.gameObject;
    openedTween.vector3Tweens[6].target = downArrowCheckbox.gameObject;
    openedTween.vector3Tweens[7].target = upArrowCheckbox.gameObject;
    openedTween.vector3Tweens[8].target = upArrowCheckbox.transform.parent.gameObject;
    openedTween.alfaTweens[0].target = labelInTitle.gameObject;
    openedTween.alfaTweens[1].target = upArrowCheckbox.gameObject;
    openedTween.alfaTweens[2].target = downArrowCheckbox.gameObject;
  }

  private void BindToFriends()
  {
    // Property changes on the profile or on its friends collection, and the manager's
    // FriendsUpdated event, all lead to a full deck rebuild.
    ProfileManager.Instance.Profile.Friends.PropertiesChanged += Friends_PropertiesChanged;
    ProfileManager.Instance.FriendsUpdated += Friends_Updated;
    ProfileManager.Instance.Profile.PropertiesChanged += Friends_PropertiesChanged;
  }

  private void Friends_Updated(object sender, System.EventArgs e)
  {
    // Full rebuild: the old cards are cleared, the deck is refilled from the current leaderboard,
    // and activation then restores the saved state.
    friendsDeckController.ClearDeck();
    LastSortedFriends = GetFriendsWithoutMine();

    friendsDeckController.InitWithList(FormFriendsList());

    PanelActivate(null, null);
  }

  private void Friends_PropertiesChanged(object sender, PropertiesChangedEventArgs e)
  {
    Friends_Updated(null, null);
  }

  public override void Start()
  {
    base.Start();
    LastSortedFriends = GetFriendsWithoutMine();
    friendsDeckController.InitWithList(FormFriendsList());
    PanelActivate(null, null);
    if (pan != null)
    {
      pan.EventStartDeactivating += PanelDeactivateFromStartMenu;
      pan.EventStartActivating += PanelActivateFromStartMenu;
    }
    // Subscribed only after the first fill, so that fill is done directly here and not through
    // Friends_Updated.
    BindToFriends();
  }

  private PlayerScorePosition[] GetFriendsWithoutMine()
  {
    var friends = new List<PlayerScorePosition>();
    
    foreach (var friend in ProfileManager.Instance.Profile.GetFriendLeaderboard())
      if (friend.id != ProfileManager.Instance.Profile.Id)
        friends.Add(friend);

    return friends.ToArray();
  }

  /// <summary>
  /// Builds the five-card starting deck: up to four friends ranked before the player, then the
  /// player, then later friends until there are five. With the own entry at rank 8 it takes ranks
  /// 1–4 plus the player and stops. With the own entry at rank 2 it takes rank 1, the player, then
  /// ranks 3, 4 and 5. Without an own entry the result holds at most four friends.
  /// </summary>
  private PlayerScorePosition[] FormFriendsList()
  {
    var friends = new List<PlayerScorePosition>();
    var minePresented = false;

    foreach (var friend in ProfileManager.Instance.Profile.GetFriendLeaderboard())
    {
      if (friend.id == ProfileManager.Instance.Profile.Id)
      {
        friends.Add(friend);
        minePresented = true;
        if (friends.Count == 5)
          break;

        continue;
      }

      if (minePresented)
      {
        if (friends.Count < 5)
          friends.Add(friend);
        else
          break;
      }
      else
      {
        // Before the player's entry only four slots are filled, which keeps one for the player.
        if (friends.Count < 4)
          friends.Add(friend);
      }
    }

    return friends.ToArray();
  }

  private void OnDestroy()
  {
    if (null != pan)
    {
      pan.EventStartDeactivating -= PanelDeactivateFromStartMenu;
      pan.EventStartActivating -= PanelActivateFromStartMenu;
    }
    if (null != slideRightBtn)
    {
      slideRightBtn.Click -= SlideRight;
    }
    if (null != slideLeftBtn)
    {
      slideLeftBtn.Click -= SlideLeft;
    }
    // A transition cut off halfway can leave these chained step handlers attached.
    if (null != openedTween)
    {
      openedTween.AllTweensFinished -= ChangingUpStep;
    }
    if (null != miniTween)
    {
      miniTween.AllTweensFinished -= ChangingDownStep;
    }
    if (ProfileManager.Instance != null)
    {
      ProfileManager.Instance.Profile.Friends.PropertiesChanged -= Friends_PropertiesChanged;
      ProfileManager.Instance.FriendsUpdated -= Friends_Updated;
      ProfileManager.Instance.Profile.PropertiesChanged -= Friends_PropertiesChanged;
    }
  }

  #region Panel's methods

  private void UpdateAvatar()
  {
    if (friendsDeckController.MineFriendCard != null)
    {
      friendsDeckController.ClearDeck();
    }
  }

  private void PanelActivateFromStartMenu(object sender, System.EventArgs e)
  {
    PanelActivate(null, null);
  }

  public void PanelDeactivateFromStartMenu(object sender, System.EventArgs e)
  {
    if (pan != null)
    {
      // Both tweens are stopped first, so Change2State passes its playing guard and starts the
      // close from the current state.
      if (panState == FriendsPanelState.Opened || panState == FriendsPanelState.Minimized || panState == FriendsPanelState.Closed)
      {
        miniTween.StopTweens();
        openedTween.StopTweens();
        Change2State(FriendsPanelState.Closed);
      }
    }
  }

  public void PanelActivate(object sender, System.EventArgs e)
  {
    // Runs only when the play menu panel is current and there is at least one other friend.
    // activatedTween blocks it while the first half of a two-step transition is still running.
    if (pan.IsCurrent)
    {
      if (LastSortedFriends.Length > 0)
      {
        openedTween.Refresh();
        if (!activatedTween)
        {
          Change2State(savedState);
        }
      }
    }
  }

  /// <summary>
  /// Target of the checkbox that Awake sets as eventReceiver. Toggles between opened and minimized
  /// and ignores the closed state.
  /// </summary>
  private void OnActivate()
  {
    if (panState == FriendsPanelState.Minimized)
    {
      Change2State(FriendsPanelState.Opened);
    }
    else if (panState == FriendsPanelState.Opened)
    {
      Change2State(FriendsPanelState.Minimized);
    }
  }

  #endregion

  public void UpdateArrows()
  {
    // The window shows four friends: with 10 friends the right button is disabled from firstInGrid
    // 6, where the window covers indexes 6 to 9.
    if (firstInGrid == 0)
    {
      slideLeftBtn.IsEnabled = false;
    }
    else
    {
      slideLeftBtn.IsEnabled = true;
      slideLeftBtn.background.alpha = 1.0f;
    }
    if (firstInGrid >= LastSortedFriends.Length - 4)
    {
      slideRightBtn.IsEnabled = false;
    }
    else
    {
      slideRightBtn.IsEnabled = true;
      slideRightBtn.background.alpha = 1.0f;
    }
  }

  private void PastePlayer(bool toTheRight)
  {
    // The deck's five cards include the player's own card. Sliding right drops the leftmost card
    // (index 0) and sliding left drops the rightmost (index 4); if that end card is the player's
    // own, the next card inward is dropped.
    int deleteCard = 4;
    if (toTheRight)
    {
      deleteCard = 0;
    }
    if (toTheRight)
    {
      if (friendsDeckController._deckCards[deleteCard].currentState == StateEnumFriends.Mine)
      {
        deleteCard++;
      }
    }
    else if (friendsDeckController._deckCards[deleteCard].currentState == StateEnumFriends.Mine)
    {
      deleteCard--;
    }
    // The card is moved out of the deck's hierarchy first, because Destroy takes effect later in
    // the frame and UpdateDeck runs before that.
    friendsDeckController._deckCards[deleteCard].transform.parent = gameObject.transform;
    Destroy(friendsDeckController._deckCards[deleteCard].gameObject);
    friendsDeckController._deckCards.RemoveAt(deleteCard);
    var player = new PlayerScorePosition();
    // Read before firstInGrid changes: sliding right from 0 brings in index 4, and sliding left
    // from 3 brings back index 2.
    if (toTheRight)
    {
      player = LastSortedFriends[firstInGrid + 4];
    }
    else
    {
      player = LastSortedFriends[firstInGrid - 1];
    }
    if (toTheRight)
    {
      friendsDeckController.PastePlayer(player);
    }
    else
    {
      friendsDeckController.PastePlayer(player);
    }
    friendsDeckController.UpdateDeck();
  }

  private void SlideRight(object sender, System.EventArgs e)
  {
    PastePlayer(true);
    firstInGrid++;
    UpdateArrows();
  }

  private void SlideLeft(object sender, System.EventArgs e)
  {
    PastePlayer(false);
    firstInGrid--;
    UpdateArrows();
  }

  #region Tween steps

  /// <summary>
  /// Second half of a close from opened: the opened tween has reversed, so the state drops to
  /// minimized, and Change2State(Closed) then reverses the mini tween.
  /// </summary>
  private void ChangingUpStep(object sender, System.EventArgs e)
  {
    panState = (FriendsPanelState)((int)panState - 1);
    openedTween.AllTweensFinished -= ChangingUpStep;
    if (friendsDeckController.gameObject.GetComponent<TweenPosition>() != null)
    {
      friendsDeckController.gameObject.GetComponent<TweenPosition>().callWhenFinished = string.Empty;
    }
    var nowTween = (FriendsPanelState)((int)panState - 1);
    Change2State(nowTween);
  }

  /// <summary>
  /// Second half of an open from closed: the mini tween has played, so the state rises to
  /// minimized, and Change2State(Opened) then plays the opened tween forward.
  /// </summary>
  private void ChangingDownStep(object sender, System.EventArgs e)
  {
    panState = (FriendsPanelState)((int)panState + 1);
    miniTween.AllTweensFinished -= ChangingDownStep;
    if (friendsDeckController.gameObject.GetComponent<TweenPosition>() != null)
    {
      friendsDeckController.gameObject.GetComponent<TweenPosition>().callWhenFinished = string.Empty;
    }
    var nowTween = (FriendsPanelState)((int)panState + 1);
    Change2State(nowTween);
  }

  /// <summary>
  /// Relies on the states being consecutive integers in the order closed, minimized, opened. Single
  /// steps update panState before a tween plays. The two far-end jumps play only the first tween
  /// and leave panState and activatedTween to the step handler, so PanelActivate stays blocked
  /// until the second step starts.
  /// </summary>
  private void Change2State(FriendsPanelState newState)
  {
    if (newState != panState)
    {
      // Skips the request only when both containers are playing.
      if (!miniTween.Playing || !openedTween.Playing)
      {
        activatedTween = true;
        if (newState == FriendsPanelState.Opened)
        {
          savedState = FriendsPanelState.Opened;
        }
        else if (newState == FriendsPanelState.Minimized)
        {
          savedState = FriendsPanelState.Minimized;
        }

        switch (newState)
        {
          case FriendsPanelState.Closed:
            if (panState == FriendsPanelState.Minimized)
            {
              activatedTween = false;
              panState = (FriendsPanelState)((int)panState - 1);
              miniTween.Play(true);
            }
            else if (panState == FriendsPanelState.Opened)
            {
              openedTween.AllTweensFinished += ChangingUpStep;
              openedTween.Play(true);
            }
            break;

          case FriendsPanelState.Minimized:
            if (panState == FriendsPanelState.Closed)
            {
              activatedTween = false;
              panState = (FriendsPanelState)((int)panState + 1);
              miniTween.Play(false);
            }
            else if (panState == FriendsPanelState.Opened)
            {
              activatedTween = false;
              panState = (FriendsPanelState)((int)panState - 1);
              openedTween.Play(true);
            }
            break;

          case FriendsPanelState.Opened:
            if (panState == FriendsPanelState.Closed)
            {
              miniTween.AllTweensFinished += ChangingDownStep;
              miniTween.Play(false);
            }
            else if (panState == FriendsPanelState.Minimized)
            {
              activatedTween = false;
              panState = (FriendsPanelState)((int)panState + 1);
              openedTween.Play(false);
            }
            break;
        }
      }
    }
  }

  #endregion
}
