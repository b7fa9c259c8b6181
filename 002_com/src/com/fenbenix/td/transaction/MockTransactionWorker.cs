/*
 * Routes transactions to the in-process MockServer instead of the network. The first OnStart
 * subscribes to MockServer's Done event, and _listen keeps later starts from subscribing again.
 * Each completion is forwarded to OnComplete only when its id is tracked by this worker.
 */
using com.fenbenix.td.utils;
using System;

namespace com.fenbenix.td.transaction
{
    public class MockTransactionWorker : TransactionWorker
    {
        private bool _listen;

        public MockTransactionWorker(string name, string address, FormatTypes format)
            : base(name, address, format)
        {
        }

        void MockServer_Done(string id, object response, Exception error)
        {
            if (!Contains(id))
                return;

            OnComplete(id, response, error);
        }

        protected override void OnStart(Transaction transaction, ServerActionTypes type, object request)
        {
            if (!_listen)
            {
                MockServer.Instance.Done += MockServer_Done;
                _listen = true;
            }

            MockServer.Instance.StartProcessing(transaction.Id, type, request);
        }
    }
}
