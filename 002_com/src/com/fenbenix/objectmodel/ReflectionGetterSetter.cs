/*
 * Wraps one reflected property so its value can be read or written on whichever target object each
 * call passes.
 */
using System.Reflection;

namespace com.fenbenix.objectmodel
{
    public class ReflectionGetterSetter
    {
        private PropertyInfo _pi;

        public ReflectionGetterSetter(PropertyInfo pi)
        {
            _pi = pi;
        }

        public object Get(object target)
        {
            // The null index list suits only non-indexed properties.
            return _pi.GetValue(target, null);
        }

        public void Set(object target, object newValue)
        {
            _pi.SetValue(target, newValue, null);
        }
    }
}
