/*
 * Base class for workers that carry transactions to a server and turn responses into results.
 * Start serializes the action to JSON or XML, or passes it as is, according to Format, and
 * optionally compresses string requests. It then tracks the transaction by id, subscribes to its
 * Done event, and calls the subclass's OnStart. Subclasses report back through OnComplete, which
 * stops tracking the transaction, retries connection failures while attempts remain, and
 * decompresses and parses the response before completing it. If a transaction ends by other means,
 * such as Abort, the Done subscription removes it, so a late OnComplete is ignored.
 */
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace com.fenbenix.td.transaction
{

    public abstract class TransactionWorker
    {
        private Dictionary<string, Transaction> _transationDict = new Dictionary<string, Transaction>();

        public TransactionWorker(string name, string address, FormatTypes format)
        {
            Name = name;
            Address = address;
            Format = format;
        }

        public string Name { get; protected set; }
        public string Address { get; protected set; }
        public FormatTypes Format { get; protected set; }
        public bool ZipRequest { get; set; }
        public bool UnZipResponse { get; set; }

        public bool Contains(string transactionId)
        {
            return _transationDict.ContainsKey(transactionId);
        }

        public void Start(Transaction transaction)
        {
            ServerActionTypes actionType = ServerActionTypes.None;
            object request;

            if (transaction.Action != null)
            {
                switch (Format)
                {
                    case FormatTypes.Json:
                        request = SerializeUtility.Obj2JsonStr(transaction.Action);
                        break;
                    case FormatTypes.Xml:
                        request = SerializeUtility.Obj2XmlStr(transaction.Action);
                        break;
                    default:
                        request = transaction.Action;
                        break;
                }
                actionType = transaction.Action.Type;
            }
            else
                request = null;

            // Логирование запроса
            if (Debug.isDebugBuild)
                com.fenbenix.td.utils.Logger.LogInfo(string.Format("Start transaction [{0}]: {1}", transaction.Id, request));

            // Архивируем транзакцию, если установлен соответствующий флаг
            if (ZipRequest && request is string)
                request = NetUtility.Zip(Encoding.UTF8.GetBytes(request as string), System.IO.Compression.CompressionMode.Compress);

            // Add throws if the id is already tracked, so a transaction can be in flight only once
            // per worker; a retry from OnComplete removes it before calling Start again.
            _transationDict.Add(transaction.Id, transaction);
            // This subscription lets the worker stop tracking the transaction when it is finished
            // or aborted from outside.
            transaction.Done += OnTransactionDoneOutside;

            OnStart(transaction, actionType, request);
        }

        /// <summary>
        /// Отменяет обработку всех транзакций
        /// </summary>
        public void AbortCurrentTransactions()
        {
            if (_transationDict.Count > 0)
            {
                // The values are copied to an array and the dictionary cleared first, since the
                // loop's calls remove entries. OnTransactionDoneOutside runs before Abort, so the
                // worker's handler is already unsubscribed when Done fires.
                var currentTransactions = _transationDict.Values.ToArray();
                _transationDict.Clear();
                foreach (var transaction in currentTransactions)
                {
                    OnTransactionDoneOutside(transaction);
                    transaction.Abort();
                }
            }
        }

        /// <summary>
        /// Вызывается, когда транзакция устанавливается на обработку
        /// </summary>
        protected abstract void OnStart(Transaction transaction, ServerActionTypes type, object request);

        /// <summary>
        /// Virtual so subclasses can also cancel their own pending work; an override must call the
        /// base to unsubscribe and stop tracking.
        /// </summary>
        protected virtual void OnTransactionDoneOutside(ITransaction sender)
        {
            sender.Done -= OnTransactionDoneOutside;
            _transationDict.Remove(sender.Id);
        }

        protected void OnComplete(string id, object response, Exception exception)
        {
            Transaction transaction;
            if (_transationDict.TryGetValue(id, out transaction))
            {
                // Unsubscribe and untrack first, so that completing the transaction below does not
                // call back into OnTransactionDoneOutside, and so a retry can add the same id
                // again in Start.
                transaction.Done -= OnTransactionDoneOutside;
                _transationDict.Remove(id);

                if (exception != null)
                {
                    // Only a ConnectionException is retried, and only when retries are configured;
                    // any other exception ends the transaction at once. With MaxFailedAttempts 1,
                    // the first timeout counts one failure and Start resends; the second ends the
                    // transaction with that error.
                    if (exception is ConnectionException && transaction.MaxFailedAttempts > 0)
                    {
                        // Логирование
                        if (Debug.isDebugBuild)
                            com.fenbenix.td.utils.Logger.LogInfo(string.Format("OnComplete transaction attempt {2} failed [{0}]: {1}", transaction.Id, exception.Message, transaction.FailedAttemptsCount + 1));

                        transaction.SetAttemptFailed(exception);

                        if (!transaction.IsDone)
                            Start(transaction);
                    }
                    else
                    {
                        // Логирование
                        if (Debug.isDebugBuild)
                            com.fenbenix.td.utils.Logger.LogInfo(string.Format("OnComplete transaction error [{0}]: {1}", transaction.Id, exception.Message));

                        transaction.SetError(exception);
                    }
                }
                else
                {
                    // Zip bytes are decompressed and decoded as UTF-8 so they are parsed as text
                    // below; a decompression failure ends the transaction with that exception.
                    if (UnZipResponse && response is byte[])
                    {
                        try
                        {
                            // Деархивудем транзакцию, если установлен соответствующий флаг
                            response = Encoding.UTF8.GetString(NetUtility.Zip(response as byte[], System.IO.Compression.CompressionMode.Decompress));
                        }
                        catch (Exception ex)
                        {
                            transaction.SetError(ex);
                            return;
                        }
                    }

                    // Логирование
                    com.fenbenix.td.utils.Logger.LogInfo(string.Format("OnComplete transaction [{0}]: {1}", transaction.Id, response));

                    if (response == null)
                        transaction.SetDone(null);
                    else if (response is string)
                    {
                        string str = response as string;

                        // The response format is detected from the content, not from Format. JSON
                        // or XML is deserialized into ResultType, and a parse failure ends the
                        // transaction with that exception. Any other string is passed as is, and
                        // SetDone accepts it only if ResultType is assignable from string.
                        if (NetUtility.IsJson(str))
                        {
                            object obj = null;
                            try
                            {
                                obj = SerializeUtility.JsonStr2Obj(str, transaction.ResultType);
                            }
                            catch (Exception ex)
                            {
                                transaction.SetError(ex);
                                return;
                            }
                            transaction.SetDone(obj);
                        }
                        else if (NetUtility.IsXml(str))
                        {
                            object obj = null;
                            try
                            {
                                obj = SerializeUtility.XmlStr2Obj(str, transaction.ResultType);
                            }
                            catch (Exception ex)
                            {
                                transaction.SetError(ex);
                                return;
                            }
                            transaction.SetDone(obj);
                        }
                        else
                            transaction.SetDone(str);
                    }
                    else
                        transaction.SetDone(response);
                }
            }
        }
    }
}
