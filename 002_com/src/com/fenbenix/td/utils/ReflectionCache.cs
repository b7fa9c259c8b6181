using System;
using System.Collections.Generic;
using System.Reflection;

namespace com.fenbenix.td.utils
{
    /// <summary>
    /// Looks up a public instance field or property of a type by name and remembers the answer
    /// (a miss too). A field wins over a property of the same name; null when neither exists.
    /// </summary>
    public static class ReflectionCache
    {
        private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> _cache =
            new Dictionary<Type, Dictionary<string, MemberInfo>>();

        public static MemberInfo GetMemberInfo(Type type, string name)
        {
            if (null == type || string.IsNullOrEmpty(name))
                return null;

            lock (_cache)
            {
                Dictionary<string, MemberInfo> members;
                if (!_cache.TryGetValue(type, out members))
                {
                    members = new Dictionary<string, MemberInfo>();
                    _cache.Add(type, members);
                }

                MemberInfo member;
                if (!members.TryGetValue(name, out member))
                {
                    member = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
                    if (null == member)
                        member = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                    members.Add(name, member);
                }

                return member;
            }
        }
    }
}
