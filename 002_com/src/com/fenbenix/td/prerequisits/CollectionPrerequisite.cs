/*
 * Condition over a sequence. It takes the argument itself, or a named field or property of it
 * found through ReflectionCache, as an IEnumerable. It filters the elements with an optional
 * select condition and tests the rest with the item condition. In All mode every selected element
 * must pass; in Any mode one passing element is enough.
 */
using System;
using System.Collections;
using System.Reflection;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.prerequisits
{
    public class CollectionPrerequisite : BasePrerequisite
    {
        public SelectTypes SelectType { get; set; }

        /// <summary>
        /// Null means every element is selected.
        /// </summary>
        public BasePrerequisite SelectPrerequisite;

        public String CollectionName { get; set; }

        /// <summary>
        /// This defaults to the base check, so an element passes when it is non-null.
        /// </summary>
        public BasePrerequisite ItemPrerequisite = new BasePrerequisite();

        public override Boolean Confirm(Object args)
        {
            if (args == null) return false;
            IEnumerable iterator = null;
            if (String.IsNullOrEmpty(CollectionName))
            {
                iterator = args as IEnumerable;
            }
            else
            {
                MemberInfo m = ReflectionCache.GetMemberInfo(args.GetType(), CollectionName);
                if (m != null)
                {
                    Object o;
                    if (m.MemberType == MemberTypes.Field)
                    {
                        o = (m as FieldInfo).GetValue(args);
                    }
                    else
                    {
                        o = (m as PropertyInfo).GetValue(args, null);
                    }
                    // A member that is missing or not enumerable leaves iterator null, and the
                    // check then returns false.
                    iterator = o as IEnumerable;
                }
            }

            if (iterator != null)
            {
                switch (SelectType)
                {
                    case SelectTypes.All:
                        foreach (Object i in iterator)
                        {
                            if (SelectPrerequisite == null || SelectPrerequisite.Confirm(i))
                            {
                                if (!ItemPrerequisite.Confirm(i))
                                {
                                    return false;
                                }
                            }
                        }
                        // An empty sequence, or one where nothing is selected, passes in All mode
                        // but fails in Any mode.
                        return true;
                    case SelectTypes.Any:
                        foreach (Object i in iterator)
                        {
                            if (SelectPrerequisite == null || SelectPrerequisite.Confirm(i))
                            {
                                if (ItemPrerequisite.Confirm(i))
                                {
                                    return true;
                                }
                            }
                        }
                        return false;
                }
            }
            return false;
        }
    }
}
