/*
 * Root condition type; by default, a condition holds for any non-null argument.
 */
using System;

namespace com.fenbenix.td.prerequisits
{
    [Serializable]
    public class BasePrerequisite
    {
        public virtual Boolean Confirm(Object args)
        {
            return args != null;
        }
    }
}
