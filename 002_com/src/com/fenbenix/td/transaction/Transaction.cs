/*
 * Defines the exceptions that end transactions, and the Transaction object that carries a
 * ServerAction to a worker and holds its outcome. Each constructor gives the instance a new GUID
 * id. It takes the result type, criticality and retry limit from the action type's
 * TransactionInfoAttribute; without the attribute the defaults are a string result, critical, and
 * no retries. A transaction ends only once, through SetDone, SetError or Abort, and later calls
 * are ignored. Done handlers fire once on completion and are then dropped, while AttemptFailed
 * fires for each failed attempt that still leaves retries.
 */
using com.fenbenix.td.utils;
using System;

namespace com.fenbenix.td.transaction
{
    public class ConnectionException : Exception
    {
        public ConnectionException(string msg) : base(msg) { }
    }

    public class TransactionException : Exception
    {
        public TransactionException(string msg) : base(msg) { }
    }

    public class TransactionAbortException : Exception
    {
        public TransactionAbortException()
            : base("The transaction was aborted") { }
    }

    public class ServerActionException : Exception
    {
        /// <summary>
        /// Copies both the server error's message and its numeric id.
        /// </summary>
        public ServerActionException(ServerError error)
            : base(error.Message)
        {
            this.Id = error.Id;
        }

        public int Id { get; private set; }
    }

    public class TransactionEventArgs : EventArgs
    {
        public TransactionEventArgs(ITransaction transaction)
        {
            this.Transaction = transaction;
        }

        public ITransaction Transaction { get; private set; }
    }

    public class Transaction : ITransaction
    {
        public event TransactionDelegate Done
        {
            add
            {
                _eventDone += value;
                // A handler added to a finished transaction is called at once; clearing both
                // delegates afterwards keeps it from running a second time.
                if (IsDone && _eventDone != null)
                {
                    _eventDone(this);
                    _eventDone = null;
                    _attemptFailed = null;
                }
            }

            remove
            {
                _eventDone -= value;
            }
        }
        
        public event TransactionDelegate AttemptFailed
        {
            add
            {
                // Handlers added after completion are dropped, since no further attempt can fail.
                if (!IsDone)
                    _attemptFailed += value;
            }

            remove
            {
                _attemptFailed -= value;
            }
        }

        private object _result;
        private TransactionDelegate _eventDone;
        private TransactionDelegate _attemptFailed;

        public Transaction(ServerAction action)
        {
            Id = Guid.NewGuid().ToString();
            Action = action;
            var a = action.Type.GetAttributeOrNull<TransactionInfoAttribute>();
            if (a != null)
            {
                ResultType = a.DefaultResultType;
                IsCritical = a.IsCritical;
                // When the attribute marks attempts as unavailable, the retry limit is forced to 0
                // whatever MaxFailedAttempts holds.
                MaxFailedAttempts = a.AvailableAttempts ? a.MaxFailedAttempts : 0;
            }
            else
            {
                ResultType = typeof(string);
                IsCritical = true;
                MaxFailedAttempts = 0;
            }
        }

        public Transaction(ServerAction action, Type resultType)
        {
            Id = Guid.NewGuid().ToString();
            Action = action;
            // The explicit result type overrides the attribute's default; criticality and retries
            // still come from the attribute.
            ResultType = resultType;
            var a = action.Type.GetAttributeOrNull<TransactionInfoAttribute>();
            if (a != null)
            {
                IsCritical = a.IsCritical;
                MaxFailedAttempts = a.AvailableAttempts ? a.MaxFailedAttempts : 0;
            }
            else
            {
                IsCritical = true;
                MaxFailedAttempts = 0;
            }
        }

        public Transaction(ServerAction action, int maxFailedAttempts)
        {
            Id = Guid.NewGuid().ToString();
            Action = action;
            // The explicit retry limit is kept even when the attribute marks attempts as
            // unavailable.
            MaxFailedAttempts = maxFailedAttempts;
            var a = action.Type.GetAttributeOrNull<TransactionInfoAttribute>();
            if (a != null)
            {
                ResultType = a.DefaultResultType;
                IsCritical = a.IsCritical;
            }
            else
            {
                ResultType = typeof(string);
                IsCritical = true;
            }
        }

        public void SetDone(object result)
        {
            if (IsDone)
                return;

            // The result is accepted when both it and ResultType are null, or when its runtime
            // type is assignable to ResultType. For example, an int result for ResultType string,
            // or a null result for a non-null ResultType, ends with a TransactionException.
            if ((ResultType == null && result == null) || (ResultType != null && result != null && ResultType.IsAssignableFrom(result.GetType())))
            {
                // A ServerActionResult carrying a server error is still stored as the result, but
                // Error is set too, so callers must check Error even when a result exists.
                if (result is ServerActionResult)
                {
                    var sar = result as ServerActionResult;
                    if (sar.Error != null)
                        Error = new ServerActionException(sar.Error);
                }

                _result = result;
            }                
            else
            {
                _result = null;
                Error = new TransactionException(string.Format("Incorrect type of transaction ({0}) result", Action != null ? Action.Type.ToString() : string.Empty));
            }

            // IsDone is set before the handlers run, so they can call GetResult.
            IsDone = true;

            if (_eventDone != null)
            {
                _eventDone(this);
                _eventDone = null;
                _attemptFailed = null;
            }
        }

        public void SetError(Exception error)
        {
            if (IsDone)
                return;

            Error = error;
            IsDone = true;

            if (_eventDone != null)
            {
                _eventDone(this);
                _eventDone = null;
                _attemptFailed = null;
            }
        }

        public void SetAttemptFailed(Exception ex)
        {
            if (IsDone)
                return;

            // The current failure is counted against the limit. With MaxFailedAttempts 2, the
            // first two failures raise the count to 1 and 2 and fire AttemptFailed; the third ends
            // the transaction, since 2 < 3. With a limit of 0, the first failure ends it.
            if (MaxFailedAttempts < FailedAttemptsCount + 1)
            {
                SetError(ex);
            }
            else
            {
                FailedAttemptsCount++;
                LastAttemptError = ex;
                if (_attemptFailed != null)
                    _attemptFailed(this);
            }
        }

        public string Id { get; private set; }
        public bool IsCritical { get; private set; }

        public object GetResult()
        {
            // Reading before completion throws; after an error the result is null.
            if (!IsDone)
                throw new Exception("Failure to get a result. Transaction has not yet ended.");
            return _result;
        }

        public void Abort()
        {
            if (IsDone)
                return;

            // An abort goes through SetError with TransactionAbortException, so Done handlers
            // still run and see it as Error.
            SetError(new TransactionAbortException());
        }

        public ServerAction Action { get; protected set; }
        public Type ResultType { get; protected set; }
        public bool IsDone { get; protected set; }
        public Exception Error { get; protected set; }
        public Exception LastAttemptError { get; protected set; }
        public int MaxFailedAttempts { get; set; }
        public int FailedAttemptsCount { get; protected set; }
    }
}
