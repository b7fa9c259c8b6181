/*
 * Shows or hides a button according to whether the profile's progress has reached a required
 * index. Awake subscribes to a panel's events. When activation starts, a locked button is
 * collapsed to zero scale, and once activation completes it is restored to full scale unless still
 * locked. The profile's openAllPanels flag overrides the lock.
 */
using System;
using UnityEngine;

public class RestrictController : MonoBehaviour
{
	/// <summary>
	/// Required progress index: the button stays hidden while this exceeds the profile's progress
	/// level index.
	/// </summary>
	public int mapRestrict;
	public GameObject button;

    public UIPanelController uiPanelController;
    private UITweenContainer _blinkTween;

    private void Awake()
    {
        uiPanelController.EventStartActivating += OnStartActivating;
        uiPanelController.EventActivated += OnActivated;
        uiPanelController.EventStartDeactivating += OnDiactivated;
    }

    private void OnStartActivating(object sender, EventArgs e)
    {
        // Only hides here, so a locked button never appears during the opening transition.
        if (mapRestrict > ProfileManager.Instance.Profile.GetProgressLevelIndex() &&
            !ProfileManager.Instance.Profile.openAllPanels)
        {
            button.transform.localScale = Vector3.zero;
        }
    }

    private void OnActivated(object sender, EventArgs e)
    {
        if (mapRestrict > ProfileManager.Instance.Profile.GetProgressLevelIndex() &&
            !ProfileManager.Instance.Profile.openAllPanels)
        {
            button.transform.localScale = Vector3.zero;
        }
        else
        {
            button.transform.localScale = Vector3.one;
        }
    }

    private void OnDiactivated(object sender, EventArgs e)
    {
        
    }
}
