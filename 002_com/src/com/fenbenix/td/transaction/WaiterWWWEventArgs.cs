/*
 * Event data for a WWW request watched under a name, with a flag telling whether it ended by
 * timeout.
 */
using System;
using UnityEngine;
using com.fenbenix.td.core;

namespace com.fenbenix.td.transaction {
    public class WaiterWWWEventArgs : EventArgs {
        public WaiterWWWEventArgs(string name,  WWW target,  bool timeout ) {
            Name = name;
            Timeout = timeout;
            Target = target;
        }
        
        public string Name { get; private set; }

        public bool Timeout { get; private set; }
        
        public WWW Target { get; private set; }
    }
}
