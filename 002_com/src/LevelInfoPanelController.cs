/*
 * Drives the level-info panel. When the panel starts activating, it loads the last viewed level
 * from the profile, refreshes the deck and routes deck card clicks to the info-card popup. Arrow
 * clicks step to the next or previous opened level, scroll the map and swap the shown level after
 * a short delay. Pressing play runs string-named check stages through CheckProfile. A stage that
 * opens a dialog returns an empty string, which stops the loop, and that dialog's result handler
 * resumes at the following stage. The current level is written back to the profile before leaving,
 * so reactivation can restore it.
 */
using System;
using System.Collections;
using System.Linq;
using com.fenbenix.td.model;
using com.fenbenix.td.core;
using UnityEngine;

public class LevelInfoPanelController : MonoBehaviour
{
	public UIPanelController panel;
	public LevelSelectMap map;
	public LevelInfoController levelInfo;
	public DeckPanelViewController deckPanel;
	public bool isAutodeck;
    public InfoCardController infoCardController;

	/// <summary>
	/// Level picked by the latest arrow click, held until the delayed UpdateLevelInfo applies it to
	/// levelInfo.
	/// </summary>
	private LevelStatistic _nextLevelStat;
	private Camera _camera3d;

	/// <summary>
	/// Unity method. Invoked when the script is loaded.
	/// </summary>
	private void Awake ()
	{
		// Cached so LoadLevel can switch the 3D camera back on just before a level loads.
		_camera3d = Camera.mainCamera;

		levelInfo.ArrowClick += HandleLevelInfoArrowClick;
		levelInfo.play.Click+=HandleLevelInfoplayClick;
		levelInfo.story.Click+=HandleLevelInfostoryClick;
        levelInfo.autodeck.Click += HandleLevelInfoautodeckClick;
		panel.EventStartActivating += HandlePanelEventStartActivating;
        panel.EventStartDeactivating += HandlePanelEventStartDeactivating;
	}

	/// <summary>
	/// Unity method. Invoked before first screen update.
	/// </summary>
	private void Start ()
	{
		
	}

	#region Deck Handlers	
    public void CardDeckInfoCall(ViewDeckItem vdi)
    {
        // Slots without a cardItem open no popup.
        if (vdi.cardItem != null)
            infoCardController.Show(vdi.cardItem, InfoCardController.InfoCardModes.CollectionMode, vdi.border.transform);
    }
	#endregion	

	#region HandlerLevelInfo

    private void HandlePanelEventStartDeactivating(object sender, EventArgs e)
    {
        // Pairs with the subscription made on activation, so sold-card results refresh the deck
        // only while this panel is up.
        infoCardController.EventTraidResult -= HandleInfoCardControllerEventTraidResult;
        // Stored so StartActivating can show the same level when the panel is opened again.
        ProfileManager.Instance.Profile.SetLastLevel(levelInfo.LevelStatistic);
    }

	private void HandlePanelEventStartActivating (object sender, System.EventArgs e)
	{
		// The coroutine polls each frame until this GameObject is active, and only then reads the
		// last level and refreshes arrows and deck.
		StartCoroutine(StartActivating());
        // Removing before adding leaves a single subscription even if activation repeats without a
        // deactivation in between.
        infoCardController.EventTraidResult -= HandleInfoCardControllerEventTraidResult;
        infoCardController.EventTraidResult += HandleInfoCardControllerEventTraidResult;
        // Same remove-then-add pattern for every deck item, so one click calls CardDeckInfoCall
        // once.
        foreach (ViewDeckItem vdi in deckPanel.hashCardsLists)
        {
            vdi.onCardClickDelegate -= CardDeckInfoCall;
            vdi.onCardClickDelegate += CardDeckInfoCall;
        }
	}

    private void HandleInfoCardControllerEventTraidResult(object sender, ResultEventArgs e)
    {
        // Only a sale changes the deck contents, so other results are ignored.
        if (e.ClikedButton == "SoldCard")
        {
            deckPanel.UpdateDeck();
        }
    }

	public IEnumerator StartActivating ()
	{
		while (!this.gameObject.active)
			yield return null;
		
		levelInfo.LevelStatistic = ProfileManager.Instance.Profile.GetLastLevel();
		
		UpdateArrowStatus();
		deckPanel.UpdateDeck();
	}
	
	private void HandleLevelInfoautodeckClick (object sender, System.EventArgs e)
	{
	}
	
	private void HandleLevelInfostoryClick (object sender, System.EventArgs e)
	{
		// Intro comics take priority over regular comics; if neither name is set, the click does
		// nothing.
		if (levelInfo.LevelStatistic.LevelSL.introComicsName != null || levelInfo.LevelStatistic.LevelSL.comicsName != null)
		{
			ProfileManager.Instance.Profile.SetLastLevel(levelInfo.LevelStatistic);
			
			// MenuInitPanel reads SavePanelState to choose the panel to reopen after the comics.
			LevelManager.Instance.SavePanelState = "LevelInfoPanel";
			if (levelInfo.LevelStatistic.LevelSL.introComicsName != null)
				LevelManager.Instance.StartComics(levelInfo.LevelStatistic.LevelSL.introComicsName);
			else
				LevelManager.Instance.StartComics(levelInfo.LevelStatistic.LevelSL.comicsName);
		}
	}

	private void HandleLevelInfoArrowClick (bool obj)
	{
		Profile profile = ProfileManager.Instance.Profile;
		// true asks for the next opened level and false for the previous one; a null result (no
		// neighbour) leaves the panel as it is.
		LevelStatistic nextLevelStat = obj 
			? profile.GetNextOpenedLevel(levelInfo.LevelStatistic) 
			: profile.GetPrevOpenedLevel(levelInfo.LevelStatistic);
		
		if (nextLevelStat != null)
		{
			_nextLevelStat = nextLevelStat;
			// Only non-random levels scroll the map.
			if (!nextLevelStat.Mode.IsRandom())
				map.StartMoveToLevelPoint(nextLevelStat.LevelKey, 0.3f);
			// The info swap waits 0.15 s, half the 0.3 s map move. Invoke finds the method by its
			// name string, so renaming UpdateLevelInfo silently breaks it.
			Invoke("UpdateLevelInfo", 0.15f);
		}
	}

	private void UpdateLevelInfo ()
	{
		levelInfo.LevelStatistic = _nextLevelStat;
		UpdateArrowStatus();
	}

	private void UpdateArrowStatus()
	{
		LevelStatistic ls=levelInfo.LevelStatistic;
		if (ls != null)
		{
			Profile profile = ProfileManager.Instance.Profile;
			LevelStatistic next = profile.GetNextOpenedLevel(ls);
			LevelStatistic prev = profile.GetPrevOpenedLevel(ls);
			// An arrow shows only if a neighbour exists and either the current level is
			// random-mode or the neighbour's Status is above zero.
			levelInfo.next.IsVisible = next != null && (ls.Mode.IsRandom() || next.Status > 0);
			levelInfo.prev.IsVisible = prev != null && (ls.Mode.IsRandom() || prev.Status > 0);
		}
		else
		{
			levelInfo.next.IsVisible = false;
			levelInfo.prev.IsVisible = false;
		}
	}
	#endregion
	#region AutoDeck

	private void AutoDeck(LevelStatistic ls)
	{
	}

	private void CheckSlot(Cards[] array, int i)
	{
	}
	#endregion
	private void LoadLevel(LevelStatistic ls)
	{
		StatisticsManager.Instance.RecordClickPlay();
			
		// Re-enables the cached 3D camera and releases the menu camera, if found, before loading.
		if (_camera3d != null) _camera3d.enabled = true;
		GameObject go = GameObject.Find("Menu3DCameraManager");
		if (go != null) go.GetComponent<Menu3DCameraManager>().UnholdCamera();
		
		ProfileManager.Instance.Profile.SetLastLevel(levelInfo.LevelStatistic);
		if (LevelManager.Instance != null)
		{
			// After the level, the menu reopens on the level select panel rather than this one.
			LevelManager.Instance.SavePanelState = "LevelSelectPanel";
			LevelManager.Instance.LoadLevel(levelInfo.LevelStatistic);
		}
	}	
	
	// Level Play
	private void HandleLevelInfoplayClick (object sender, System.EventArgs e)
	{
		// If the deck reports Tower slots as free, play is blocked by a dialog whose result opens
		// the collection. Otherwise the checks start at the "autodeck" stage.
		if (!deckPanel.IsTypeFree(CardCategories.Tower))
		{
			ProfileManager.Instance.Profile.SetLastLevel(levelInfo.LevelStatistic);
			isAutodeck=true;
			CheckProfile("autodeck");
		}
		else
		{
			MessageBoxManager.Instance.Show(
				Localization.instance.Get("#CHECK_DECK_TITLE"),
				Localization.instance.Get("#EMPTY_SLOTS_IN_DECK"),
				null,
				Localization.instance.Get("#OK"),
				null,
				OpenCollection_DialogResult,
				false
			);
		}
	}

	void OpenCollection_DialogResult(object sender, ResultEventArgs e)
	{
		
		// Any dialog result opens the collection through the UIPanelManager on the parent; with no
		// parent, nothing happens.
		Transform parent = this.transform.parent;
		if (parent)
		{
			UIPanelManager panelManager = parent.GetComponent<UIPanelManager>();
			panelManager.StartSetCurrentPanel("CollectionPanel");
		}
	}
	
	#region CheckProfileCollectionAndDeck	
	/// <summary>
	/// Runs stages in turn. For example, "autodeck" returns "emptyslots", that returns "cardlimit",
	/// that returns "loadlevel", and loadlevel loads the level and returns empty, which ends the
	/// loop. Dialog callbacks call this again with the stage after the one that stopped.
	/// </summary>
	private void CheckProfile(string startStage)
	{
		string resultString;
		while (true)
		{
			resultString = CheckCollectionAndDeck(startStage);
			if (string.IsNullOrEmpty(resultString)) break;
			startStage = resultString;
		}
	}

	string CheckCollectionAndDeck(string stage)
	{		
		if (stage=="loadlevel")
			LoadLevel(levelInfo.LevelStatistic);
		else if(stage=="autodeck")
		{
			// On a failed card prerequisite, the left button reads Autodeck if the level defines
			// one, otherwise Cancel; the right button is Continue.
			if(levelInfo.LevelStatistic.LevelSL.cardPrerequisite!=null && !levelInfo.LevelStatistic.LevelSL.cardPrerequisite.Confirm(ProfileManager.Instance.Profile))
			{
				isAutodeck=false;
				MessageBoxManager.Instance.Show(
		            Localization.instance.Get("#CHECK_DECK_TITLE"),
		            Localization.instance.Get("#"+levelInfo.LevelStatistic.LevelKey.ToUpper()+"_"+levelInfo.LevelStatistic.Mode.ToString().ToUpper()+"_CARD_PREREQUISITE"),
		            levelInfo.LevelStatistic.LevelSL.autodeck!=null?Localization.instance.Get("#AUTODECK"):Localization.instance.Get("#CANCEL"),
		            null,
		            Localization.instance.Get("#CONTINUE"),
		            Checkdeck_DialogResult,
		            false
	            );
			}
			else
				return ("emptyslots");
		}
		else if (stage=="emptyslots")
		{
			if (ProfileManager.Instance.Profile.EmptySlotsInDeck())
			{
				MessageBoxManager.Instance.Show(
					Localization.instance.Get("#CHECK_DECK_TITLE"),
					Localization.instance.Get("#EMTY_SLOTS_IN_DECK"),
					Localization.instance.Get("#CANCEL"),
					null,
					Localization.instance.Get("#CONTINUE"),
					CheckEmptySlots_DialogResult,
					false
	       		);
			}
			else
				return ("cardlimit");
			
		}
		else if (stage=="cardlimit")
		{
			// Applies only to a level never won that has a reward. It counts how many collectible
			// cards the reward can add and warns if the collection has less free space. Example:
			// three reward keys, two of them isCollect, give cardCount 2; free space 1 shows the
			// alert.
			if (levelInfo.LevelStatistic.Wins == 0 && levelInfo.LevelStatistic.LevelSL.reward != null)
			{
				int cardCount;
				if (levelInfo.LevelStatistic.LevelSL.reward.rewardDrop!=null)
					cardCount = ResourceManager.Instance.RandomGroups.GetGroup(levelInfo.LevelStatistic.LevelSL.reward.rewardDrop.rg).collectedCount;
				else if (levelInfo.LevelStatistic.LevelSL.reward.rewardCards!=null)
					cardCount = levelInfo.LevelStatistic.LevelSL.reward.rewardCards.Count(key => ResourceManager.Instance.CardResources[key].CardSL.isCollect);
				else if (levelInfo.LevelStatistic.LevelSL.mode!=GameModes.Normal)
					cardCount = 3;
				else
					cardCount = 0;
				
				if (cardCount!=0 && ProfileManager.Instance.Profile.GetCardCollectionSpace() < cardCount)
				{
					MessageBoxManager.Instance.Show(
						Localization.instance.Get("#CHECK_COLLECTION_TITLE"),
						Localization.instance.Get("#CARD_LIMIT_ALERT"),
						Localization.instance.Get("#CANCEL"),
						null,
						Localization.instance.Get("#CONTINUE"),
						CheckCardLimit_DialogResult,
						false
					);
					// Stops the loop here; CheckCardLimit_DialogResult loads the level if Continue
					// is chosen.
					return (string.Empty);
				}
			}
			return ("loadlevel");
		}
		// Reached after loadlevel, after a dialog, or for an unknown stage name; the empty result
		// ends CheckProfile's loop.
		return (string.Empty);
	}

	private void CheckEmptySlots_DialogResult(object sender, ResultEventArgs e)
	{
		// ButtonRight is Continue and resumes at the card-limit stage; any other button cancels
		// play.
		if (e.ClikedButton == "ButtonRight")
		{			
			CheckProfile("cardlimit");
		}
	}

	private void Checkdeck_DialogResult(object sender, ResultEventArgs e)
	{
		if (e.ClikedButton == "ButtonRight")
		{			
			// Continuing past the prerequisite warning clears the autodeck flag and moves on to
			// the empty-slot check.
			isAutodeck=false;
			CheckProfile("emptyslots");
		}
		else if (e.ClikedButton == "ButtonLeft")
		{
			// ButtonLeft means Autodeck only when the level defines one; otherwise it was Cancel
			// and nothing happens.
			if(levelInfo.LevelStatistic.LevelSL.autodeck!=null)
				AutoDeck(levelInfo.LevelStatistic);
		}
	}
	
	private void CheckCardLimit_DialogResult(object sender, ResultEventArgs e)
	{		
		if (e.ClikedButton == "ButtonRight")
		{
			// Continue past the card-limit alert loads at once, since loadlevel is the last stage.
			LoadLevel(levelInfo.LevelStatistic);
		}
	}
	#endregion
}
