using System;
using Security.Interfaces.KeyStores;
using Security.Persistence;

namespace Security.Configuration
{
    /// <summary>
    /// A temporary key store held in memory, for the keys of one protocol run.
    /// </summary>
    public class DefaultVolatileKeyStoreConfiguration : KeyStoreConfiguration
    {
        public override string UniqueID => "security:KeyStoreConfiguration:" + GetType().Name;
        public override string Name => GetType().Name;
        public override Type Storage => typeof(VolatileStorage);
        public override bool IsTemporary => true;
    }
}
