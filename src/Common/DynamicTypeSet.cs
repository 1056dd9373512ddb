/*
 * Serves ITypeSet from an array copied out of the given sequence at construction, so later changes
 * to that sequence are not reflected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    ///  implements list of type from interface
    /// </summary>
    public class DynamicTypeSet : ITypeSet
    {
        private readonly Type[] _types;

        public DynamicTypeSet(IEnumerable<Type> types)
        {
            _types = types.ToArray();
        }

        public IEnumerable<Type> GetTypes()
        {
            return _types;
        }
    }
}
