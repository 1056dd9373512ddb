using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Common
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Opens the embedded resource of the given name, which may leave out the namespace the
        /// build puts in front of it; a resource of exactly that name comes first.
        /// </summary>
        public static Stream GetResourceStream(this Assembly assembly, string name)
        {
            var names = assembly.GetManifestResourceNames();
            var full = names.FirstOrDefault(n => n == name)
                ?? names.FirstOrDefault(n => n.EndsWith("." + name, StringComparison.OrdinalIgnoreCase));
            if (full == null)
                throw new FileNotFoundException("E2262-02: resource [" + name + "] is not in assembly [" + assembly.GetName().Name + "].");
            return assembly.GetManifestResourceStream(full);
        }
    }
}
