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
        /// build puts in front of it.
        /// </summary>
        public static Stream GetResourceStream(this Assembly assembly, string name)
        {
            var full = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n == name || n.EndsWith("." + name, StringComparison.OrdinalIgnoreCase));
            if (full == null)
                throw new FileNotFoundException("E2262-02: resource [" + name + "] is not in assembly [" + assembly.GetName().Name + "].");
            return assembly.GetManifestResourceStream(full);
        }
    }
}
