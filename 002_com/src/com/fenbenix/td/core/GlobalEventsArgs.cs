/*
 * Event arguments that carry either one float or one string. The chosen constructor sets only that
 * property, leaving the other at 0 or null, and the parameterless constructor leaves both unset.
 */
using System;

namespace com.fenbenix.td.core
{
    public class GlobalEventsArgs : EventArgs
    {
        public GlobalEventsArgs(float argValue)
        {
            ArgFloatValue = argValue;
        }
        
        public GlobalEventsArgs(string argValue)
        {
            ArgStringValue = argValue;
        }

        public GlobalEventsArgs() { }

        public float ArgFloatValue
        {
            get;
            private set;
        }

        public string ArgStringValue
        {
            get;
            private set;
        }

    }
}
