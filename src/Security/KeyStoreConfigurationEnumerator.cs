using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Security.Interfaces.KeyStores;

namespace Security
{
    /// <summary>
    /// The key store configurations the program holds: one instance of each concrete
    /// configuration class of the loaded assemblies that has a public parameterless constructor.
    /// </summary>
    public static class KeyStoreConfigurationEnumerator
    {
        public static IEnumerable<KeyStoreConfiguration> Available
        {
            get
            {
                return PartialTypeResolver.GetAllTypes()
                    .Where(t => t.IsClass && !t.IsAbstract && PartialTypeResolver.IsAssignableFromLoadable(typeof(KeyStoreConfiguration), t))
                    .Where(t => t.GetConstructor(Type.EmptyTypes) != null)
                    .Select(t => (KeyStoreConfiguration)Activator.CreateInstance(t))
                    .ToList();
            }
        }
    }
}
