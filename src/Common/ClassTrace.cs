using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Switches tracing on and off by type. A type is traced when it or one of its base types is
    /// switched on, so a trace flag subclass is included when its parent flag is enabled.
    /// </summary>
    public static class ClassTrace
    {
        private static readonly HashSet<Type> _enabled = new HashSet<Type>();

        /// <summary>
        /// Switches the trace of a type; returns true when its setting changed.
        /// </summary>
        public static bool SetTrace(Type type, bool enable)
        {
            lock (_enabled)
                return enable ? _enabled.Add(type) : _enabled.Remove(type);
        }

        public static bool IsTraceEnabled(this Type type)
        {
            lock (_enabled)
            {
                if (0 == _enabled.Count)
                    return false;
                for (var t = type; null != t; t = t.BaseType)
                    if (_enabled.Contains(t))
                        return true;
                return false;
            }
        }

        internal static bool IsAnyTraceEnabled
        {
            get { lock (_enabled) return _enabled.Any(); }
        }
    }
}
