using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.fenbenix.td.transaction
{
    /// <summary>
    /// Runs one WWW request per id and raises the handler given to Wait once the request is done,
    /// or with Timeout set when it runs longer than timeout seconds. WaitWithDelay starts the
    /// request only after retryDelay seconds (used for repeated attempts). Cancel forgets a
    /// request, so its handler is never raised. Created on first use and kept across scenes.
    /// </summary>
    public class WaiterWWW : MonoBehaviour
    {
        private class Waiter
        {
            public string Id;
            public string Url;
            public WWWForm Form;
            public EventHandler<WaiterWWWEventArgs> Handler;
            public float StartTime;
            public WWW Request;
        }

        private static WaiterWWW _instance;

        public static WaiterWWW Instance
        {
            get
            {
                if (null == _instance)
                {
                    _instance = FindObjectOfType(typeof(WaiterWWW)) as WaiterWWW;
                    if (null == _instance)
                    {
                        GameObject go = new GameObject("WaiterWWW");
                        DontDestroyOnLoad(go);
                        _instance = go.AddComponent<WaiterWWW>();
                    }
                }
                return _instance;
            }
        }

        /// <summary>Seconds a request may run before it is reported as timed out.</summary>
        public float timeout = 30f;

        /// <summary>Seconds WaitWithDelay waits before it starts the request.</summary>
        public float retryDelay = 3f;

        private readonly Dictionary<string, Waiter> _waiters = new Dictionary<string, Waiter>();

        void Awake()
        {
            if (null == _instance)
                _instance = this;
        }

        void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
        }

        public void Wait(string id, string url, object form, EventHandler<WaiterWWWEventArgs> handler)
        {
            Add(id, url, form as WWWForm, handler, 0f);
        }

        public void WaitWithDelay(string id, string url, object form, EventHandler<WaiterWWWEventArgs> handler)
        {
            Add(id, url, form as WWWForm, handler, retryDelay);
        }

        public void Cancel(string id)
        {
            Waiter waiter;
            if (null != id && _waiters.TryGetValue(id, out waiter))
            {
                _waiters.Remove(id);
                if (null != waiter.Request)
                    waiter.Request.Dispose();
            }
        }

        private void Add(string id, string url, WWWForm form, EventHandler<WaiterWWWEventArgs> handler, float delay)
        {
            Cancel(id);

            Waiter waiter = new Waiter
            {
                Id = id,
                Url = url,
                Form = form,
                Handler = handler,
                StartTime = Time.realtimeSinceStartup + delay
            };
            _waiters[id] = waiter;

            if (delay <= 0f)
                waiter.Request = CreateRequest(waiter);
        }

        private static WWW CreateRequest(Waiter waiter)
        {
            return null != waiter.Form ? new WWW(waiter.Url, waiter.Form) : new WWW(waiter.Url);
        }

        void Update()
        {
            if (_waiters.Count == 0)
                return;

            float now = Time.realtimeSinceStartup;
            List<Waiter> finished = null;

            foreach (Waiter waiter in _waiters.Values)
            {
                if (null == waiter.Request)
                {
                    if (now >= waiter.StartTime)
                    {
                        waiter.StartTime = now;
                        waiter.Request = CreateRequest(waiter);
                    }
                    continue;
                }

                if (waiter.Request.isDone || now - waiter.StartTime > timeout)
                {
                    if (null == finished)
                        finished = new List<Waiter>();
                    finished.Add(waiter);
                }
            }

            if (null == finished)
                return;

            foreach (Waiter waiter in finished)
            {
                // A handler run earlier in this frame may have cancelled or replaced this request.
                Waiter current;
                if (!_waiters.TryGetValue(waiter.Id, out current) || current != waiter)
                    continue;

                _waiters.Remove(waiter.Id);
                bool timedOut = !waiter.Request.isDone;
                if (null != waiter.Handler)
                    waiter.Handler(this, new WaiterWWWEventArgs(waiter.Id, waiter.Request, timedOut));
            }
        }
    }
}
