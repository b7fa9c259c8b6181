/*
 * Sends transactions over HTTP through WaiterWWW. OnStart builds the URL, wraps the string or byte
 * request as a form field named data, and hands it to WaiterWWW with WaiterWWW_Done as the
 * callback. That callback turns a timeout or a WWW error into a ConnectionException, which the
 * base class may retry. Otherwise it passes the response text, or raw bytes for zip content, to
 * OnComplete. When a transaction ends by another route, its pending request is cancelled.
 */
using com.fenbenix.td.utils;
using System;
using System.Linq;
using System.Text;
using UnityEngine;

namespace com.fenbenix.td.transaction
{
    public class HTTPTransactionWorker : TransactionWorker
    {
        public HTTPTransactionWorker(string name, string address, FormatTypes format)
            : base(name, address, format)
        {
        }

        protected void WaiterWWW_Done(object sender, WaiterWWWEventArgs e)
        {
            // Responses for ids this worker no longer tracks, such as aborted transactions, are
            // dropped.
            if (!Contains(e.Name))
                return;

            if (e.Timeout)
                OnComplete(e.Name, null, new ConnectionException("Timeout"));
            else if (!string.IsNullOrEmpty(e.Target.error))
                OnComplete(e.Name, null, new ConnectionException(e.Target.error));
            else 
            {
                if (UnZipResponse)
                {
                    string type;
                    // Raw bytes are passed only when unzipping is on and the header names
                    // application/zip; OnComplete then decompresses them. In every other case the
                    // text is passed.
                    if (e.Target.responseHeaders.TryGetValue("CONTENT-TYPE", out type) && type.Contains("application/zip"))
                    {
                        OnComplete(e.Name, e.Target.bytes, null);
                    }
                    else
                        OnComplete(e.Name, e.Target.text, null);
                }
                else
                    OnComplete(e.Name, e.Target.text, null);
            }
        }

        protected virtual string GetQueryString(Transaction transaction, object request)
        {
            // Appends the action type's enum name as the at parameter; the Action must be set.
            return Address + "?at=" + transaction.Action.Type;
        }

        protected override void OnStart(Transaction transaction, ServerActionTypes type, object request)
        {
            string pQueryString = GetQueryString(transaction, request);

            object pForm = null;
            if (request is string)
            {
                WWWForm form = new WWWForm();
                form.AddField("data", request as string);
                pForm = form;
            }
            else if (request is byte[])
            {
                WWWForm form = new WWWForm();
                form.AddBinaryData("data", request as byte[]);
                pForm = form;
            }
            else
            {
                // Any other request kind, null included, fails the transaction at once with a
                // plain Exception, which the base class never retries.
                OnComplete(transaction.Id, null, new Exception("Unsupported request format"));
                return;
            }

            // Once a transaction has a failed attempt, it is resent through WaitWithDelay instead
            // of at once.
            if (transaction.FailedAttemptsCount == 0)
                WaiterWWW.Instance.Wait(transaction.Id, pQueryString, pForm, WaiterWWW_Done);
            else
                WaiterWWW.Instance.WaitWithDelay(transaction.Id, pQueryString, pForm, WaiterWWW_Done);
        }

        /// <summary>
        /// Decodes a byte response as UTF-8, decompressing it first when UnZipResponse is set.
        /// </summary>
        protected string BytesResponseToString(byte[] response)
        {
            // Деархивудем транзакцию, если установлен соответствующий флаг
            if (UnZipResponse)
                response = NetUtility.Zip(response, System.IO.Compression.CompressionMode.Decompress);

            return System.Text.Encoding.UTF8.GetString(response);
        }

        protected override void OnTransactionDoneOutside(ITransaction sender)
        {
            base.OnTransactionDoneOutside(sender);
            // After the base class stops tracking the transaction, the pending WWW request is
            // cancelled so it does not keep running.
            WaiterWWW.Instance.Cancel(sender.Id);
        }
    }
}
