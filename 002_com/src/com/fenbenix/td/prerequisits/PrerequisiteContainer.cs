/*
 * Composite condition that checks its child conditions against the same argument and combines
 * their results with AND, OR or XOR. Children are evaluated in list order.
 */
using System;
using System.Collections.Generic;

namespace com.fenbenix.td.prerequisits
{
    public class PrerequisiteContainer : BasePrerequisite
    {
        public PrerequisiteContainer()
        {
            Items = new List<BasePrerequisite>();
        }

        #region Properties

        public LogicTypes Logic
        {
            get;
            set;
        }

        #endregion

        public List<BasePrerequisite> Items;

        public override Boolean Confirm(Object args)
        {
            // A null or empty item list fails regardless of Logic.
            if (Items != null && Items.Count > 0)
            {
                // A single child decides alone and Logic is ignored. For example, XOR over one
                // child returns that child's own result.
                if (Items.Count == 1)
                {
                    return Items[0].Confirm(args);
                }
                else
                {
                    switch (Logic)
                    {
                        case LogicTypes.AND:
                            // AND stops at the first failing child and OR stops at the first
                            // passing one, so later children are not evaluated.
                            foreach (BasePrerequisite it in Items)
                            {
                                if (!it.Confirm(args))
                                {
                                    return false;
                                }
                            }
                            return true;
                        case LogicTypes.OR:
                            foreach (BasePrerequisite it in Items)
                            {
                                if (it.Confirm(args))
                                {
                                    return true;
                                }
                            }
                            return false;
                        case LogicTypes.XOR:
                            // XOR compares only the first two children. With results true and
                            // false it returns true, and further items are not evaluated.
                            return Items[0].Confirm(args) != Items[1].Confirm(args);
                    }
                }
            }
            return false;
        }
    }
}
