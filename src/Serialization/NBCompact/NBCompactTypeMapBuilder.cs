/*
 * Builds the id-to-type map the deserializer needs by creating one instance of each concrete
 * NBCompactRecord type and reading its Tag.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Serialization.NBCompact
{
    public static class NBCompactTypeMapBuilder
    {
        public static IReadOnlyDictionary<long, Type> GenerateTypeMap(IEnumerable<Type> types)
        {
            var tm = new Dictionary<long, Type>();
            var tset = types
                .Where(t => typeof(NBCompactRecord).IsAssignableFrom(t))
                .Where(t => !t.IsAbstract);

            foreach (var t in tset)
            {
                var inst = (NBCompactRecord)Activator.CreateInstance(t);
                // Dictionary.Add throws if two types share a Tag, so every id maps to exactly one
                // type.
                tm.Add(inst.Tag, t);
            }

            return tm;
        }

        public static IReadOnlyDictionary<long, Type> GenerateTypeMap(ITypeSet typeset)
        {
            return GenerateTypeMap(typeset.GetTypes());
        }
    }
}
