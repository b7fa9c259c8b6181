/*
 * Walks the player through the cards waiting in the profile's BufferCollection, showing one info
 * card at a time in reward mode. On activation the panel shows the first buffered card, or goes
 * back at once if there is none. Collecting or selling a card removes it from the buffer and shows
 * the next, and the panel goes back once the buffer is empty. Info-card handlers are removed and
 * then added on activation, so repeated activations keep a single subscription, and they are
 * detached when deactivation starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using com.fenbenix.td.core;
using com.fenbenix.td.model;

using UnityEngine;

public class SessionRewardPanelController : MonoBehaviour {

	public UIPanelController panel;
	public InfoCardController infoCard;
	
	private Action _continueAction;

	private InfoCardController.InfoCardModes _infoMode;

#region MonoBehaviour Methods
	private void Awake() {
		_infoMode = InfoCardController.InfoCardModes.RewardMode;
		panel.EventStartActivating += HandlePanelEventStartActivating;
		panel.EventActivated += HandlePanelEventActivated;
		panel.EventStartDeactivating += HandlePanelEventStartDeactivating;
		panel.EventDeactivated += HandlePanelEventDeactivated;
	}

	private void HandlePanelEventDeactivated (object sender, EventArgs e)
	{
		if ( null != _continueAction ) {
			_continueAction();
		} // if
		// Cleared after running, so each SetContinueAction fires at most once.
		_continueAction = null;
	}

	private void HandlePanelEventStartDeactivating (object sender, EventArgs e)
	{
		infoCard.Hide();
		infoCard.EventCollect -= Next;
		infoCard.EventTraidResult -= HandleInfoCardEventTraidResult;
	}

	private void HandlePanelEventStartActivating (object sender, EventArgs e)
	{
		infoCard.Hide();
		infoCard.EventCollect -= Next;
		infoCard.EventCollect += Next;
		infoCard.EventTraidResult -= HandleInfoCardEventTraidResult;
		infoCard.EventTraidResult += HandleInfoCardEventTraidResult;
	}

	private void HandleInfoCardEventTraidResult (object sender, ResultEventArgs e)
	{
		// Only "SoldCard" button results are acted on; any other button is ignored.
		if ( "SoldCard" == e.ClikedButton ) {
			var card = e.Content as Card;
			if ( null != card ) {
				ProfileManager.Instance.Profile.BufferCollection.Remove(card.Id);
			}
			if (ProfileManager.Instance.Profile.BufferCollection.Count > 0) {
				infoCard.Show(ProfileManager.Instance.Profile.BufferCollection.Values.First(), _infoMode);
			} else {
				panel.Back();
			} // if else
		} // if
	}

	public void SetContinueAction(Action continueAction) {
		_continueAction = continueAction;
	}

	private void HandlePanelEventActivated (object sender, EventArgs e)
	{
		if (ProfileManager.Instance.Profile.BufferCollection.Count > 0) {
			infoCard.Show(ProfileManager.Instance.Profile.BufferCollection.Values.First(), _infoMode);
		} else {
			panel.Back();
		} // if else
	}
	
	private void Next(object sender, EventArgs e) {
		ProfileManager.Instance.Profile.BufferCollection.Remove(infoCard.CurrentCard.Id);
		if (ProfileManager.Instance.Profile.BufferCollection.Count > 0) {
			infoCard.Show(ProfileManager.Instance.Profile.BufferCollection.Values.First(), _infoMode);
		} else {
			panel.Back();
		} // if else
	}
#endregion

}
