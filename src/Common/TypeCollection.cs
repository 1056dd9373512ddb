using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// A fixed list of types with a fast membership test. The order given is kept and repeated
    /// types are listed once.
    /// </summary>
    public class TypeCollection : IEnumerable<Type>
    {
        private readonly Type[] _types;

        private readonly HashSet<Type> _set;

        public TypeCollection(IEnumerable<Type> types)
        {
            _set = new HashSet<Type>();
            _types = types.Where(t => _set.Add(t)).ToArray();
        }

        public IEnumerable<Type> Types => _types;

        public int Count => _types.Length;

        public bool Contains(Type type)
        {
            return _set.Contains(type);
        }

        public IEnumerator<Type> GetEnumerator()
        {
            return ((IEnumerable<Type>)_types).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return string.Join(" ", _types.Select(t => t.Name));
        }
    }
}
