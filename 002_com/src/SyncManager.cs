/*
 * Keeps a profile in sync with the server in offline mode by polling on a timer. The component
 * destroys itself when an online TransactionManager exists, and otherwise starts disabled. Once
 * enabled, Update fires every period seconds of real time: with no network it marks the user
 * logged out, when not logged in it runs OfflineLogin, and otherwise it runs OfflinePing. _paused
 * blocks new requests until the Done handler clears it and restarts the timer. A successful login
 * that reports the profiles out of sync opens a chain of dialogs to keep either the local or the
 * server profile. Quitting outside the editor is deferred once so that a final SyncProfile can
 * run.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.xml;
using UnityEngine;

public class SyncManager : BaseMediator
{
    /// <summary>
    /// Measured with realtimeSinceStartup, so pausing or scaling game time does not slow the poll.
    /// </summary>
    private float _lastTransactionTime;
    private bool _paused;
    public float period = 5.0f;
    /// <summary>
    /// Prevents a second out-of-sync dialog from stacking when later logins report the same state.
    /// </summary>
    private bool _messageBoxShown;
    private string _message;

    public static SyncManager Instance { get; private set; }

    public override void Awake()
    {
        if (TransactionManager.Instance != null && !TransactionManager.Instance.IsOffline)
        {
            // Only the else branch sets Instance, so when an online TransactionManager is present
            // Instance stays null.
            Destroy(gameObject);
        }
        else
        {
            base.Awake();
            Instance = this;
            // Update does not run until some other code sets enabled back to true.
            enabled = false;
            _lastTransactionTime = Time.realtimeSinceStartup;
        }
    }

    public bool IsLogin { get; private set; }

    /// <summary>
    /// Requires both a successful login or ping and some network reachability.
    /// </summary>
    public bool CanSync
    {
        get { return IsLogin && Application.internetReachability != NetworkReachability.NotReachable; }
    }

    /// <summary>
    /// The next poll that fires will run OfflineLogin instead of a ping.
    /// </summary>
    public void Relogin()
    {
        IsLogin = false;
    }

    /// <summary>
    /// Unity function, called per-frame if the object is enabled.
    /// </summary>
    public override void Update()
    {
        // For example, with period 5 and the last transaction at 10.0, a request is sent on the
        // first frame after realtime passes 15.0.
        if (!_paused && Time.realtimeSinceStartup - _lastTransactionTime > period)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                IsLogin = false;
                // The timer is reset here, so the next network check waits a full period. _paused
                // is not set, because no request is sent.
                _lastTransactionTime = Time.realtimeSinceStartup;
                return;
            }

            if (!IsLogin)
            {
                _paused = true;
                ProfileManager.Instance.OfflineLogin().Done += OfflineLogin_Done;
            }
            else
            {
                _paused = true;
                ProfileManager.Instance.OfflinePing().Done += Ping_Done;
            }
        }
    }

    public void UpdateToken()
    {
        Logger.LogInfo("UpdateToken");
        if (ProfileManager.LoginType == LoginTypes.Steam && SteamAPIProxy.Instance != null)
        {
            ProfileManager.Token = SteamAPIProxy.Instance.GetSessionToken();
        }
    }

    private void Ping_Done(ITransaction sender)
    {
        _paused = false;
        _lastTransactionTime = Time.realtimeSinceStartup;
        if (sender.Error != null)
        {
            IsLogin = false;
            if (ErrorManager.IsAuthError(sender))
            {
                UpdateToken();
                // An auth failure retries sooner. With period 5 the timer is moved back 2.5 s, so
                // the next attempt comes about 2.5 s later.
                _lastTransactionTime -= period / 2.0f;
            }
        }
        else
        {
            IsLogin = true;
            _paused = false;
            _lastTransactionTime = Time.realtimeSinceStartup;
        }
    }

    private void OfflineLogin_Done(ITransaction sender)
    {
        _paused = false;
        _lastTransactionTime = Time.realtimeSinceStartup;
        if (sender.Error != null)
        {
            IsLogin = false;
            if (ErrorManager.IsAuthError(sender))
            {
                UpdateToken();
                _lastTransactionTime -= period / 2.0f;
            }
        }
        else
        {
            IsLogin = true;
            _paused = false;
            _lastTransactionTime = Time.realtimeSinceStartup;
            // The message shows the local profile level and the server's level. Without the Unsync
            // flag, the profile is synced straight away.
            if ((sender.GetResult() as OfflineLoginActionResult).Return.Unsync)
            {
                if (!_messageBoxShown)
                {
                    _message = String.Format(Localization.instance.Get("#UNSYNC_MESSAGE"), ProfileManager.Instance.Profile.Level, (sender.GetResult() as OfflineLoginActionResult).Return.Level);
                    _messageBoxShown = true;
                    MessageBoxManager.Instance.Show(Localization.instance.Get("#UNSYNC_DIALOG_TITLE"), _message,
                        Localization.instance.Get("#LOCAL_PROFILE"), null, Localization.instance.Get("#SERVER_PROFILE"), Handle_DialogResult, true);
                }
            }
            else
            {
                ProfileManager.Instance.SyncProfile();
            }
        }
    }

    /// <summary>
    /// Either choice goes through a confirmation dialog. Its ButtonLeft reopens this dialog and its
    /// ButtonRight carries out the choice. _messageBoxShown is cleared first so that a later login
    /// may show the dialog again.
    /// </summary>
    private void Handle_DialogResult(object sender, ResultEventArgs e)
    {
        _messageBoxShown = false;
        if (e.ClikedButton == "ButtonLeft")
        {
            MessageBoxManager.Instance.Show(Localization.instance.Get("#UNSYNC_DIALOG_TITLE"),
                Localization.instance.Get("#SAVE_LOCAL_PROFILE_MESSAGE"),
                Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#OK"), SaveLocalProfile_DialogResult, true);
        }
        else if (e.ClikedButton == "ButtonRight")
        {
            MessageBoxManager.Instance.Show(Localization.instance.Get("#UNSYNC_DIALOG_TITLE"),
                Localization.instance.Get("#SAVE_SERVER_PROFILE_MESSAGE"),
                Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#OK"), SaveSeverProfile_DialogResult, true);
        }
    }

    /// <summary>
    /// Confirming calls SyncProfile. Declining returns to the choice dialog with the same saved
    /// _message.
    /// </summary>
    private void SaveLocalProfile_DialogResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonLeft")
        {
            MessageBoxManager.Instance.Show(Localization.instance.Get("#UNSYNC_DIALOG_TITLE"), _message,
                Localization.instance.Get("#LOCAL_PROFILE"), null, Localization.instance.Get("#SERVER_PROFILE"), Handle_DialogResult, true);
        }
        else if (e.ClikedButton == "ButtonRight")
        {
            _messageBoxShown = false;
            ProfileManager.Instance.SyncProfile();
        }
    }

    /// <summary>
    /// Confirming calls ErrorManager.Reload(false) instead of SyncProfile.
    /// </summary>
    private void SaveSeverProfile_DialogResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonLeft")
        {
            MessageBoxManager.Instance.Show(Localization.instance.Get("#UNSYNC_DIALOG_TITLE"), _message,
                Localization.instance.Get("#LOCAL_PROFILE"), null, Localization.instance.Get("#SERVER_PROFILE"), Handle_DialogResult, true);
        }
        else if (e.ClikedButton == "ButtonRight")
        {
            _messageBoxShown = false;
            ErrorManager.Instance.Reload(false);
        }
    }

    /// <summary>
    /// Makes the deferral happen once, so the Quit issued after the sync goes through.
    /// </summary>
    private bool _syncOnQuit = true;

    private void OnApplicationQuit()
    {
        if (!Application.isEditor && _syncOnQuit && CanSync)
        {
            _syncOnQuit = false;
            // The quit is cancelled so the sync can finish first. The app closes from whichever
            // handler below runs first: sync done or dialog closed.
            Application.CancelQuit();
            MessageBoxManager.Instance.Show(Localization.instance.Get("#SYNC_DIALOG_TITLE"),
                Localization.instance.Get("#SYNC_DIALOG_MESSAGE"), null, null, null, SyncOnQuit_DialogResult, true);
            _paused = true;
            ProfileManager.Instance.SyncProfile().Done += SyncOnQuit_Done;
        }
    }

    private void SyncOnQuit_Done(ITransaction sender)
    {
        LevelManager.Instance.Quit();
    }

    private void SyncOnQuit_DialogResult(object sender, ResultEventArgs e)
    {
        LevelManager.Instance.Quit();
    }

    private void OnDestroy()
    {
        Instance = null;
    }
}
