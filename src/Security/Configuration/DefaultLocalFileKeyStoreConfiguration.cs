using System;
using Security.Interfaces.KeyStores;
using Security.Persistence;

namespace Security.Configuration
{
    /// <summary>
    /// A key store whose catalog is kept in a local file and outlives the run.
    /// </summary>
    public class DefaultLocalFileKeyStoreConfiguration : KeyStoreConfiguration
    {
        public override string UniqueID => "security:KeyStoreConfiguration:" + GetType().Name;
        public override string Name => GetType().Name;
        public override Type Storage => typeof(FileStorage);
        public override bool IsTemporary => false;
    }
}
