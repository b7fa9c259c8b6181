/*
 * Constant condition that returns its stored Result whatever argument it gets.
 */
using System;

namespace com.fenbenix.td.prerequisits
{
    public class FixedPrerequisite : BasePrerequisite
    {
        public Boolean Result { get; set; }

        public override bool Confirm(object args)
        {
            return Result;
        }

    }
}
