/*
 * Condition that reads a named field or property of the argument through ReflectionCache and
 * passes its value to a nested condition. This lets checks step into an object's members.
 */
using System;
using System.Reflection;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.prerequisits
{
    public class PropertySelector : BasePrerequisite
    {
        public PropertySelector()
        {

        }

        #region Properties

        public String PropertyName
        {
            get;
            set;
        }

        public BasePrerequisite Prerequisite
        {
            get;
            set;
        }

        #endregion

        public override Boolean Confirm(Object args)
        {
            // Both a name and an argument are required, and a member that can't be resolved also
            // fails.
            if (String.IsNullOrEmpty(PropertyName) || args == null)
            {
                return false;
            }

            MemberInfo m = ReflectionCache.GetMemberInfo(args.GetType(), PropertyName);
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
                // Without a nested condition, finding the member is enough to pass, even when its
                // value is null.
                return Prerequisite != null ? Prerequisite.Confirm(o) : true;
            }
            return false;
        }

    }
}
