using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using QUASADEX.Configuration;

namespace Common
{
    /// <summary>
    /// Prepares <see cref="ObjectFactory"/> at program start: load the application's assemblies,
    /// add the program's own, then install their types.
    /// </summary>
    public static class ObjectFactorySetup
    {
        private static readonly List<Assembly> _assemblies = new List<Assembly>();

        /// <summary>
        /// Loads the assemblies in the application directory whose file names pass
        /// <paramref name="filter"/> (default: <see cref="DefaultObjectFactoryAssemblyFilter"/>).
        /// Files that are no .NET assembly are skipped.
        /// </summary>
        public static void LoadAssemblies(Func<string, bool> filter = null)
        {
            filter = filter ?? DefaultObjectFactoryAssemblyFilter.ApplicationAssemblies;
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => filter(Path.GetFileName(f))))
            {
                try
                {
                    Add(Assembly.Load(AssemblyName.GetAssemblyName(file)));
                }
                catch (BadImageFormatException)
                {
                }
            }
        }

        /// <summary>
        /// Adds the program's own assembly, which the file filter does not pass when it is an .exe
        /// (this one, also when a script host such as csharp is the entry assembly).
        /// </summary>
        public static void LoadOwnAssembly()
        {
            Add(typeof(ObjectFactorySetup).Assembly);
        }

        /// <summary>
        /// Hands the types of the loaded assemblies to the object factory.
        /// </summary>
        public static void Install()
        {
            lock (_assemblies)
            {
                ObjectFactory.Install(_assemblies.SelectMany(PartialTypeResolver.GetLoadableTypes).ToArray());
            }
        }

        private static void Add(Assembly assembly)
        {
            lock (_assemblies)
            {
                if (!_assemblies.Contains(assembly))
                    _assemblies.Add(assembly);
            }
        }
    }
}
