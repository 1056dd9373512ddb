using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// Finds a type by a name that may be partial: an assembly-qualified name, a full name, or a
    /// name without its namespace. An assembly part that names no loaded assembly is ignored, so
    /// names stored by older builds still resolve.
    /// </summary>
    public static class PartialTypeResolver
    {
        private static readonly ConcurrentDictionary<string, Type> _resolved = new ConcurrentDictionary<string, Type>();

        /// <summary>
        /// Every type of the assemblies loaded into the application domain.
        /// </summary>
        public static IEnumerable<Type> GetAllTypes()
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(GetLoadableTypes);
        }

        /// <exception cref="TypeLoadException">When no type matches.</exception>
        public static Type Resolve(string name, IEnumerable<Type> types = null)
        {
            if (!TryResolve(name, types, out var type))
            {
                throw new TypeLoadException("E2141-04: type [" + name + "] was not found.");
            }

            return type;
        }

        /// <summary>
        /// Searches <paramref name="types"/>, or every loaded type when it is null. A full-name
        /// match wins over a match of the name's last parts.
        /// </summary>
        public static bool TryResolve(string name, IEnumerable<Type> types, out Type type)
        {
            type = null;
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            name = name.Trim();
            if (types == null)
            {
                if (_resolved.TryGetValue(name, out type))
                {
                    return true;
                }

                type = Type.GetType(name, false);
            }

            if (type == null)
            {
                // "Namespace.Type, Assembly": the assembly part is dropped unless the name is generic.
                var comma = name.IndexOf(',');
                var typename = 0 < comma && name.IndexOf('[') < 0 ? name.Substring(0, comma).Trim() : name;
                var candidates = (types ?? GetAllTypes()).Where(t => t.FullName != null).ToList();
                type = candidates.FirstOrDefault(t => t.FullName == typename)
                    ?? candidates.FirstOrDefault(t => t.FullName.EndsWith("." + typename, StringComparison.Ordinal)
                                                   || t.FullName.EndsWith("+" + typename, StringComparison.Ordinal));
            }

            if (type != null && types == null)
            {
                _resolved[name] = type;
            }

            return type != null;
        }

        internal static IEnumerable<Type> GetLoadableTypes(Assembly assembly) => GetLoadableTypes(assembly, true);

        /// <summary>
        /// IsAssignableFrom for a type of GetLoadableTypes; false where the runtime cannot load the type's fields.
        /// </summary>
        internal static bool IsAssignableFromLoadable(Type type, Type candidate)
        {
            try
            {
                return type.IsAssignableFrom(candidate);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly, bool retry)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
            catch (TypeLoadException) when (retry)
            {
                // Mono reports the first type it cannot load this way; asked again, it lists the others.
                return GetLoadableTypes(assembly, false);
            }
        }
    }
}
