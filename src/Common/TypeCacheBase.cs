using System;
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// Resolves assembly-qualified type names once and keeps the result.
    /// </summary>
    public static class TypeCacheBase
    {
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public static Type GetType(string name)
        {
            Type result;

            lock (_types)
            {
                if (!_types.TryGetValue(name, out result))
                {
                    result = Type.GetType(name, true);
                    _types.Add(name, result);
                }
            }

            return result;
        }
    }
}
