/*
 * Shows a blocking wait message while certain server transactions are pending in online mode. In
 * offline mode it destroys itself; otherwise it listens to ProfileManager for each new
 * transaction. Transactions of the types listed in NeedWait lock the UI camera at once and show
 * the wait message if still pending after delay. Retryable types also get an AttemptFailed handler
 * that locks the UI at once, with no delay. _transactionIDSet ties each lock to one transaction
 * ID, and Transaction_Done releases that lock and hides the message once the set is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.xml;
using UnityEngine;

public class WaitMessageManager : BaseMediator
{
    /// <summary>
    /// Seconds a waited transaction may run before the message appears. A transaction done within
    /// that time never shows it.
    /// </summary>
    public float delay = 1.0f;

    public static WaitMessageManager Instance { get; private set; }

    public override void Awake()
    {
        Instance = this;
        base.Awake();
    }

    public override void Start()
    {
        if (TransactionManager.Instance.IsOffline)
        {
            Destroy(gameObject);
        }
        else
        {
            ProfileManager.Instance.TransactionCreated += ProfileManager_TransactionCreated;
        }
    }

    /// <summary>
    /// Holds the IDs that currently hold a UI lock. Each Add is paired with LockUICamera(true) and
    /// each Remove with LockUICamera(false), so a transaction locks at most once.
    /// </summary>
    private HashSet<string> _transactionIDSet = new HashSet<string>();

    private void ProfileManager_TransactionCreated(ITransaction transaction)
    {
        if (CheckAttemptsFailed(transaction))
        {
            transaction.AttemptFailed += Transaction_AttemptFailed;
        }

        if (NeedWait(transaction))
        {
            // The lock comes before the delayed message, so input is blocked even when the message
            // never shows.
            GUIUtils.LockUICamera(true);
            transaction.Done += Transaction_Done;
            _transactionIDSet.Add(transaction.Id);
            StartCoroutine(WaitToShow(transaction, delay));
        }
    }

    private void Transaction_AttemptFailed(ITransaction sender)
    {
        // Removing and then adding keeps exactly one Done handler, whether or not NeedWait already
        // subscribed or an earlier failed attempt did.
        sender.Done -= Transaction_Done;
        sender.Done += Transaction_Done;
        if (!_transactionIDSet.Contains(sender.Id))
        {
            GUIUtils.LockUICamera(true);
            _transactionIDSet.Add(sender.Id);
            // A zero delay shows the message on the next frame, as long as the transaction is
            // still pending.
            StartCoroutine(WaitToShow(sender, 0.0f));
        }
    }

    private void Transaction_Done(ITransaction sender)
    {
        if (_transactionIDSet.Contains(sender.Id))
        {
            GUIUtils.LockUICamera(false);
            _transactionIDSet.Remove(sender.Id);
        }
        // This runs for untracked senders too, so any Done handled here with no tracked IDs left
        // closes the wait message.
        if (_transactionIDSet.Count == 0)
        {
            HideMessage();
        }
    }

    private bool CheckAttemptsFailed(ITransaction transaction)
    {
        // Transactions with no allowed failed attempts and the login, profile, ping and
        // server-check types never get the failed-attempt handler.
        return (transaction.MaxFailedAttempts > 0 && transaction.Action.Type != ServerActionTypes.Login
            && transaction.Action.Type != ServerActionTypes.OfflineLogin
            && transaction.Action.Type != ServerActionTypes.GetProfile
            && transaction.Action.Type != ServerActionTypes.OfflineGetProfile
            && transaction.Action.Type != ServerActionTypes.Ping
            && transaction.Action.Type != ServerActionTypes.OfflinePing
            && transaction.Action.Type != ServerActionTypes.ServerCheck);
    }

    private bool NeedWait(ITransaction transaction)
    {
        if (transaction.IsDone)
        {
            // A transaction that is already done when reported needs no lock.
            return false;
        }
        switch (transaction.Action.Type)
        {
            case ServerActionTypes.ResetProfile:
            case ServerActionTypes.SetName:
            case ServerActionTypes.FuseCard:
            case ServerActionTypes.EvolCard:
            case ServerActionTypes.SellCard:
            case ServerActionTypes.SellBufferCard:
            case ServerActionTypes.TakeCard:
            case ServerActionTypes.BuyCard:
            case ServerActionTypes.BuyPersonalCard:
            case ServerActionTypes.BuyTalent:
            case ServerActionTypes.LootOpenCard:
            case ServerActionTypes.DailyOpenCard:
            case ServerActionTypes.LootTakeCard:
            case ServerActionTypes.DailyTakeCard:
            case ServerActionTypes.LootTakeAll:
            case ServerActionTypes.DailyTakeAll:
            case ServerActionTypes.GetLeaderboard:
                return true;
            case ServerActionTypes.SessionOver:
                var sessionAction = transaction.Action as com.fenbenix.td.transaction.SessionAction;
                // SessionOver blocks only on a win; other results do not wait.
                return sessionAction.Result == GameStates.Win;
            default: return false;
        }
    }

    public void HideMessage()
    {
        if (MessageBoxManager.Instance.WaitShowing)
        {
            MessageBoxManager.Instance.CloseWait();
        }
    }

    private void ShowMessage()
    {
        if (!MessageBoxManager.Instance.WaitShowing)
        {
            // A running game is paused before the message covers it. This is checked only when the
            // message is not already showing.
            if (GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Play)
            {
                GameManager.Instance.SetState(GameStates.Pause);
            }
            MessageBoxManager.Instance.ShowWait();
        }
    }

    private IEnumerator WaitToShow(ITransaction transaction, float delay)
    {
        yield return new WaitForSeconds(delay);
        // For example, with delay 1.0 a transaction done after 0.3 s is skipped here. Its lock was
        // already released by Transaction_Done.
        if (!transaction.IsDone)
        {
            ShowMessage();
        }
    }

    private void OnDestroy()
    {
        Instance = null;
        if (ProfileManager.Instance != null)
        {
            // Unsubscribes so that ProfileManager keeps no reference to the destroyed component.
            ProfileManager.Instance.TransactionCreated -= ProfileManager_TransactionCreated;
        }
    }
}
