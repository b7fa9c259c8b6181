/*
 * Shows the level-up panel. On activation it displays the profile level and shows the talents
 * message only when that level is in the talent levels list, setting the NewTalents flag in that
 * case. It always clears LevelUp. Continue goes back; share is wired only when the socialSharing
 * preference is on.
 */
using UnityEngine;
using System;
using System.Linq;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;

public class LevelUpPanelController : MonoBehaviour
{
    public UILabel levelLabel;
    public UILabel messageLabel;

    public UIButtonController continueButton;
    public UIButtonController shareButton;

    public ShareSocialController shareSocialController;

    private UIPanelController _panel;

    private void Awake()
    {
        _panel = GetComponent<UIPanelController>();
        _panel.EventStartActivating += Handle_panelEventStartActivating;
        continueButton.Click += HandleContinueButtonClick;
        if (GlobalPreferences.Instance.GetValue("socialSharing").ToBool())
        {
            shareButton.Click += HandleShareButtonClick;
        }
        else
        {
            // With sharing off, the share button gets no handler and continue is moved to local x
            // = 0.
            var localPos = continueButton.transform.localPosition;
            localPos.x = 0;
            continueButton.transform.localPosition = localPos;
        }
    }

    private void HandleContinueButtonClick(object sender, EventArgs e)
    {
        _panel.Back();
    }

    private void HandleShareButtonClick(object sender, EventArgs e)
    {
        shareSocialController.iconId = "pwd";
        // The share text embeds the level number currently shown in levelLabel.
        shareSocialController.shareTextMessage = string.Format(Localization.instance.Get("#SHARE_NEW_LEVEL"), levelLabel.text);
    }

    private void Handle_panelEventStartActivating(object sender, EventArgs e)
    {
        var profile = ProfileManager.Instance.Profile;

	    levelLabel.text = profile.Level.ToString();
        messageLabel.enabled = ResourceManager.Instance.Talents.levels.Contains(profile.Level);
	    if(messageLabel.enabled)
	    {
            profile.Set("NewTalents", true);
	    }

        // Clearing LevelUp marks this level-up as already shown.
        profile.Set("LevelUp", false);

        ProfileManager.Instance.PanelEnter(gameObject.name);
    }
}
