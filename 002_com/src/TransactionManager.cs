/*
 * Builds named transaction workers from the inspector settings in Awake, maps server action types
 * to those workers, and dispatches each transaction to one of them. A lock makes new sends abort
 * instead of starting. Each WorkerSettings entry becomes an HTTP, signed HTTP or mock worker.
 * Route entries and the default worker are then resolved by worker name, so every one of those
 * names must match a worker entry or a KeyNotFoundException is thrown. The three Send overloads
 * pick a worker by the transaction's action type, by an explicit action type, or by worker name.
 * Instance is assigned only after all of this setup has succeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.transaction;

public enum WorkerTypes { HTTP, SignedHTTP, Mock }

[Serializable]
public class WorkerSettings
{
    public string name;
    public WorkerTypes type;
    public string address;
    public FormatTypes requestFormat;
    public bool zipRequest;
    public bool unzipResponce;
}

[Serializable]
public class RouteSettings
{
    public ServerActionTypes actionType;
    public string workerName;
}

public class TransactionManagerSettings : MonoBehaviour
{
    public WorkerSettings[] workers;
    public RouteSettings[] route;
    public string defaultWorker;
}

public class TransactionManager : BaseMediator
{
    public TransactionManagerSettings settings;

    private Dictionary<string, TransactionWorker> _workersDict;
    private Dictionary<ServerActionTypes, TransactionWorker> _routeDict;
    private TransactionWorker _defaultWorker;
    private bool _locked;

    public TransactionManager()
    {
    }

    public static TransactionManager Instance { get; private set; }

    public override void Awake()
    {
        base.Awake();

        _workersDict = new Dictionary<string, TransactionWorker>();
        TransactionWorker worker = null;
        foreach (var ws in settings.workers)
        {
            // The address field is used as a GlobalPreferences key, with itself as the fallback
            // value, so a stored preference can replace the configured address.
            var address = GlobalPreferences.Instance.GetValue(ws.address, ws.address).ToString();
            switch (ws.type)
            {
                case WorkerTypes.HTTP:
                    worker = new HTTPTransactionWorker(ws.name, address, ws.requestFormat);
                    break;

                case WorkerTypes.SignedHTTP:
                    worker = new SignedHTTPTransactionWorker(ws.name, address, ws.requestFormat);
                    break;

                case WorkerTypes.Mock:
                    worker = new MockTransactionWorker(ws.name, address, ws.requestFormat);
                    break;
            }
            worker.ZipRequest = ws.zipRequest;
            worker.UnZipResponse = ws.unzipResponce;
            // Two worker entries with the same name make Dictionary.Add throw and stop the setup.
            _workersDict.Add(ws.name, worker);
        }

        _routeDict = new Dictionary<ServerActionTypes, TransactionWorker>();
        foreach (var r in settings.route)
        {
            // A duplicate action type throws, and a worker name missing from the worker list
            // throws KeyNotFoundException.
            _routeDict.Add(r.actionType, _workersDict[r.workerName]);
        }

        _defaultWorker = _workersDict[settings.defaultWorker];

        Instance = this;
    }

    /// <summary>
    /// Отправляет транзакцию на обработку с использованием маршрута по умолчанию, заданного в настройках
    /// </summary>
    public void Send(Transaction transaction)
    {
        // While locked, the transaction is never handed to a worker; the Aborting coroutine aborts
        // it one frame later instead of inside Send.
        if (_locked)
        {
            StartCoroutine(Aborting(transaction));
        }
        else
        {
            // A transaction with no Action, or whose action type has no route, goes to the default
            // worker.
            if (transaction.Action != null && _routeDict.TryGetValue(transaction.Action.Type, out var worker))
                worker.Start(transaction);
            else
                _defaultWorker.Start(transaction);
        }
    }

    /// <summary>
    /// Отправляет транзакцию определенного действия на обработку с использованием маршрута по умолчанию, заданного в настройках
    /// </summary>
    public void Send(ServerActionTypes type, Transaction transaction)
    {
        if (_locked)
        {
            StartCoroutine(Aborting(transaction));
        }
        else
        {
            if (_routeDict.TryGetValue(type, out var worker))
                worker.Start(transaction);
            else
                _defaultWorker.Start(transaction);
        }
    }

    /// <summary>
    /// Отправляет транзакцию на обработку определенным обработчиком
    /// </summary>
    public void Send(string workerName, Transaction transaction)
    {
        if (_locked)
        {
            StartCoroutine(Aborting(transaction));
        }
        else
        {
            // This overload has no default fallback: an unknown workerName throws
            // KeyNotFoundException.
            _workersDict[workerName].Start(transaction);
        }
    }

    private IEnumerator Aborting(Transaction transaction)
    {
        yield return null;
        transaction.Abort();
    }

    /// <summary>
    /// After this call, every Send aborts its transaction until Unlock is called; with
    /// abortCurrent, the transactions already in flight on every worker are aborted as well.
    /// </summary>
    public void Lock(bool abortCurrent)
    {
        _locked = true;

        if (abortCurrent)
        {
            foreach (var w in _workersDict.Values)
            {
                w.AbortCurrentTransactions();
            }
        }
    }

    public void Unlock()
    {
        _locked = false;
    }

    public bool IsOffline
    {
        // Without settings the manager counts as offline; otherwise the GameObject name of the
        // settings component decides.
        get { return settings != null ? settings.name == "Offline" : true; }
    }
}
