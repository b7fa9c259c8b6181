/*
 * Ties the level-select screen together: Awake subscribes to the main panel, the map and the
 * secondary panel manager, and map clicks lead to the level info panel. On start activating it
 * starts music, turns the 3D camera off and has the map rebuild from the profile. On activated it
 * opens the first pending panel the profile calls for; if there is none, it refreshes the new-item
 * icons, lets the map reveal new points and pans to a level. bInitialTween carries over to the
 * map's next FinishedTween, where tutorial triggers run.
 */
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;

public class LevelSelectPanelController : MonoBehaviour
{
	public UIPanelController panel;
	public UIPanelManager secondaryMenu;
	public LevelSelectMap map;
    public UITweenContainer disableTweenContainer;
    public UITweenContainer buttonsTweenContainer;
    private Camera _camera3d;
    /// <summary>
    /// Set on activation; the next FinishedTween clears it, so tutorial checks run once per
    /// activation.
    /// </summary>
    private bool bInitialTween = false;
    /// <summary>
    /// Set when switching from another panel to the level info panel hid the buttons, so closing
    /// that panel plays them back in.
    /// </summary>
    private bool bLevelInfoHidButtons = false;

    public UISprite newShopIcon;
    public UISprite newTalentIcon;
    public UISprite newCollectionIcon;

	// Use this for initialization
	private void Awake () 
	{
		// Stays null if there is no main camera; the camera handlers check for that.
		_camera3d = Camera.mainCamera;
		panel.EventStart += HandlePanelEventStart;
		panel.EventStartActivating += HandlePanelEventStartActivating;
		panel.EventActivated += HandlePanelEventActivated;
		panel.EventDeactivated += HandlePanelEventDeactivated;
		panel.EventStartDeactivating += HandlePanelEventStartDeactivating;
		map.LevelPointSelected += HandleMapLevelPointSelected;
        map.FinishedTween += HandleMapEvent_FinishedTween;
        map.ActionAreaPress += HandleMapActionAreaPress;
        map.hardRandom.button.Click += HandleMapHardRandomClick;
        map.normalRandom.button.Click += HandleMapNormalRandomClick;
        map.mediumRandom.button.Click += HandleMapmediumRandombuttonClick;
		secondaryMenu.StartChanging += HandleSecondaryMenuStartChanging;
		secondaryMenu.StopChanging += HandleSecondaryMenuStopChanging;
        secondaryMenu.CurrentPanelChanged += HandleSecondaryMenuCurrentPanelChanged;
	}

    private void HandleMapActionAreaPress(object sender, System.EventArgs e)
    {
        // Only the listed panels close on a map press; any other panel, or none, is left open.
        if(secondaryMenu.CurrentPanel != null)
        switch(secondaryMenu.CurrentPanel.name)
        {
            case "CollectionPanel":
            case "ForgePanel":
            case "LevelInfoPanel":
            case "LevelUpPanel":
            case "ShopPanel":
            case "TalentsPanel":
                secondaryMenu.CurrentPanel.Close();
                break;
        }
    }

    void HandleMapmediumRandombuttonClick (object sender, System.EventArgs e)
    {
        GrindClick(GameModes.RandomMedium);
    }

    void HandleMapNormalRandomClick (object sender, System.EventArgs e)
    {
        GrindClick(GameModes.RandomEasy);
    }

    void HandleMapHardRandomClick (object sender, System.EventArgs e)
    {
        GrindClick(GameModes.RandomHard);
    }

    void GrindClick(GameModes mode)
    {
        // Indexing Grinds needs an entry for the mode; that level becomes the last level, the map
        // pans over showTime and the level info panel opens.
        LevelStatistic lst = ProfileManager.Instance.Profile.Grinds[mode];
        ProfileManager.Instance.Profile.SetLastLevel(lst);
        map.StartMoveToLevelPoint(lst.LevelKey, map.showTime);
        secondaryMenu.StartSetCurrentPanel("LevelInfoPanel");
    }

    void HandleSecondaryMenuCurrentPanelChanged(object sender, System.EventArgs e)
    {
        // A switch from no panel is handled in HandleSecondaryMenuStartChanging, which leaves the
        // buttons for the level info panel.
        if(secondaryMenu.PrevPanel != null && secondaryMenu.CurrentPanel != null && secondaryMenu.CurrentPanel.gameObject.name == "LevelInfoPanel")
        {
            buttonsTweenContainer.Play(false);
            bLevelInfoHidButtons = true;
        }
    }

	void HandleSecondaryMenuStopChanging (object sender, System.EventArgs e)
	{
		// Runs when the menu settles on no panel. The map is re-enabled, and if a panel was just
		// closed, the activation logic reruns and the disable tweens play back.
		if(secondaryMenu.CurrentPanel == null)
		{
			if(!map.IsEnabled)
				map.IsEnabled = true;
			if(secondaryMenu.PrevPanel != null)
				StartCoroutine(StartPanelEventActivated());
			if(secondaryMenu.PrevPanel != null)
			{
				disableTweenContainer.Play(true);
                // The level info panel hides the buttons only when reached from another panel,
                // so it replays them only in that case.
                if (secondaryMenu.PrevPanel.gameObject.name != "LevelInfoPanel" || bLevelInfoHidButtons)
                {
                    buttonsTweenContainer.Play(true);
                }
                // Cleared so the next visit to the level info panel starts unmarked.
                bLevelInfoHidButtons = false;
			}
		}
	}

	IEnumerator StartPanelEventActivated()
	{
		// The call happens one frame later, after the StopChanging handlers have returned.
		yield return null;
		HandlePanelEventActivated(this, System.EventArgs.Empty);
	}

	void HandleSecondaryMenuStartChanging (object sender, System.EventArgs e)
	{
		// Opening a panel disables the map. Opening from the bare map plays the disable tweens
		// out, and the buttons too unless the target is the level info panel; leaving the level
		// info panel for another panel also hides the buttons.
		if(secondaryMenu.NextPanel != null)
		{
			if(map.IsEnabled)
				map.IsEnabled = false;
			if(secondaryMenu.CurrentPanel == null)
			{
				disableTweenContainer.Play(false);
                if (secondaryMenu.NextPanel.gameObject.name != "LevelInfoPanel")
                {
                    buttonsTweenContainer.Play(false);
                }
			}
            else if (secondaryMenu.CurrentPanel.gameObject.name == "LevelInfoPanel")
            {
                buttonsTweenContainer.Play(false);
            }
		}
	}

	private void HandlePanelEventStartDeactivating (object sender, System.EventArgs e)
	{
	}

	private void HandlePanelEventDeactivated (object sender, System.EventArgs e)
	{
		// Turns the 3D camera back on after HandlePanelEventStartActivating turned it off.
		if(_camera3d != null)
			_camera3d.enabled = true;
	}

	private void HandleMapLevelPointSelected (object sender, LevelSelectMap.LevelSelectedEventArgs e)
	{
		// A selection without a statistic is ignored.
		if(e.LevelStat != null)
		{
			ProfileManager.Instance.Profile.SetLastLevel(e.LevelStat);
			secondaryMenu.StartSetCurrentPanel("LevelInfoPanel");
            TutorialManager.Instance.OnTrigger(TutorialTrigger.SelectLevel, e.LevelStat.LevelKey);
		}
	}

	/// <summary>
	/// Checks pending states in a fixed order: level-up flag, buffered collection, loot, preorder,
	/// daily bonus. The first match opens its panel and nothing more happens. Closing that panel to
	/// none reruns this method, so pending items are handled one after another.
	/// </summary>
	private void HandlePanelEventActivated (object sender, System.EventArgs e)
	{
        if (ProfileManager.Instance.Profile.Get("LevelUp", false))
        {
            secondaryMenu.StartSetCurrentPanel("LevelUpPanel");
        }
        else if (ProfileManager.Instance.Profile.BufferCollection.Count > 0)
        {
            MessageBoxManager.Instance.Show(Localization.instance.Get("#LOOT_MSG_CAPTION"),
                                         Localization.instance.Get("#LOOT_FOGOTTEN_MSG"),
                                         null, Localization.instance.Get("#OK"), null, null, true);
            secondaryMenu.StartSetCurrentPanel("PANEL_Reward");
            return;
        }
        else if (ProfileManager.Instance.Profile.Loot != null)
        {
            MessageBoxManager.Instance.Show(Localization.instance.Get("#LOOT_MINIGAME_MSG_CAPTION"), Localization.instance.Get("#LOOT_MINIGAME_FOGOTTEN_MSG")
                , null, Localization.instance.Get("#OK"), null, null, true);
            secondaryMenu.StartSetCurrentPanel("LootMiniGame");
        }
        else if (ProfileManager.Instance.Profile.Preorder != null)
        {
            // Preorder opens the same loot mini game panel, without a message.
            secondaryMenu.StartSetCurrentPanel("LootMiniGame");
        }
        else if (ProfileManager.Instance.Profile.Daily != null)
        {
            TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "DailyBonus");
            secondaryMenu.StartSetCurrentPanel("DailyBonusGame");
        }
        else
        {
            newCollectionIcon.enabled = ProfileManager.Instance.Profile.Get("NewCollection", false);
            newShopIcon.enabled = ProfileManager.Instance.Profile.Get("NewShop", false);
            newTalentIcon.enabled = ProfileManager.Instance.Profile.Get("NewTalents", false);
            if (TutorialManager.Instance.isShown)
            {
                TutorialManager.Instance.PrefabColliderOn();
            }
            // Lets the map's Update start revealing the points SetLevelStatistics queued.
            map.canShowNewPoints = true;
            if (map.NewPoints != null && map.NewPoints.Count > 0)
            {
                // The last new point in level order becomes the last level, and the reveal
                // coroutine does the panning.
                ProfileManager.Instance.Profile.SetLastLevel(map.NewPoints[map.NewPoints.Count - 1].LevelStat);
            }
            else
            {
                // move to last level
                string lk = ProfileManager.Instance.Profile.GetLastStoryLevel().LevelKey;
                map.StartMoveToLevelPoint(lk, map.showTime);
            }
            bInitialTween = true;
            foreach (var lst in ProfileManager.Instance.Profile.StoryLevels.Values)
            {
                // Turns the tutorial collider on for an open, unwon Normal level whose OpenLevel
                // trigger is pending; the first FinishedTween turns it off before firing that
                // trigger.
                if (lst.Mode == GameModes.Normal && lst.Wins == 0 && lst.Status > 0
                    && TutorialManager.Instance.checkTrigger(TutorialTrigger.OpenLevel, lst.LevelKey))
                {
                    TutorialManager.Instance.PrefabColliderOn();
                }
            }
        }
	}

    void HandleMapEvent_FinishedTween (object sender, System.EventArgs e)
    {
        // Runs on every FinishedTween, even when bInitialTween is not set.
        ProfileManager.Instance.PanelEnter(this.gameObject.name);
        if (bInitialTween)
        {
            bInitialTween = false;
            if (LevelManager.Instance.CurrentMode == GameModes.Normal && ProfileManager.Instance.Profile.CanForgeHelpShow(LevelManager.Instance.LastSessionResult))
            {
                TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "ForgeHelp");
                // Resetting the session result stops the forge help from firing again.
                LevelManager.Instance.LastSessionResult = GameStates.None;
            }
            foreach (var lst in ProfileManager.Instance.Profile.StoryLevels.Values)
            {
                if (lst.Mode == GameModes.Normal && lst.Wins == 0 && lst.Status > 0)
                {
                    if (TutorialManager.Instance.isShown)
                    {
                        TutorialManager.Instance.PrefabColliderOff();
                    }
                    TutorialManager.Instance.OnTrigger(TutorialTrigger.OpenLevel, lst.LevelKey);
                }
            }
        }
        AchieveHintsManager.Instance.ShowPool();
    }

	private void HandlePanelEventStart (object sender, System.EventArgs e)
	{
	}	

	private void HandlePanelEventStartActivating (object sender, System.EventArgs e)
	{
		AudioManager.Instance.StartMusic(MusicList.LEVEL_SELECT_MUSIC, null);
		if(_camera3d != null)
			_camera3d.enabled = false;
		// Cleared before SetLevelStatistics queues points, so Update cannot start a reveal before
		// activation completes.
		map.canShowNewPoints = false;
		map.SetLevelStatistics();
	}
}
