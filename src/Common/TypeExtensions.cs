using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// Data members: the public instance fields and the readable, non-indexed public instance
    /// properties of a type, inherited ones included.
    /// </summary>
    public static class TypeExtensions
    {
        public static IEnumerable<FieldOrPropertyMember> GetDataMembers(this Type type)
        {
            foreach (var member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                if (member is FieldInfo field)
                {
                    yield return new FieldOrPropertyMember(field);
                }
                else if (member is PropertyInfo property && property.CanRead && property.GetIndexParameters().Length == 0)
                {
                    yield return new FieldOrPropertyMember(property);
                }
            }
        }

        /// <summary>
        /// Base class members come first, each class's members in the order its source declares
        /// them.
        /// </summary>
        public static IEnumerable<FieldOrPropertyMember> GetDataMembersInDeclaredOrder(this Type type)
        {
            return type.GetDataMembers()
                .OrderBy(m => GetDepth(m.Info.DeclaringType))
                .ThenBy(m => m.Info.MetadataToken);
        }

        /// <summary>
        /// The name is matched exactly; null when the type has no such data member.
        /// </summary>
        public static FieldOrPropertyMember GetDataMember(this Type type, string name)
        {
            return type.GetDataMembers().FirstOrDefault(m => m.Name == name);
        }

        public static FieldOrPropertyMember TryGetDataMember(this Type type, string name)
        {
            return type.GetDataMember(name);
        }

        private static int GetDepth(Type type)
        {
            int depth = 0;
            for (; type.BaseType != null; type = type.BaseType)
                ++depth;
            return depth;
        }
    }
}
