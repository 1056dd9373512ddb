using System;
using Common;

namespace Security.Interfaces.KeyStores
{
    /// <summary>
    /// Describes one kind of key store: its name, the storage that holds its catalog and whether
    /// it is temporary. The implementation is the key store class the program has installed.
    /// </summary>
    public abstract class KeyStoreConfiguration
    {
        public abstract string UniqueID { get; }
        public abstract string Name { get; }
        public abstract Type Storage { get; }
        public abstract bool IsTemporary { get; }

        public virtual Type Implementation => ObjectFactory.TryGetInstanceType(typeof(IKeyStore));

        public virtual bool IsOperational => Implementation != null;

        /// <summary>
        /// The version of the assembly that holds the implementation; null when none is installed.
        /// </summary>
        public virtual Version Version => Implementation?.Assembly.GetName().Version;
    }
}
