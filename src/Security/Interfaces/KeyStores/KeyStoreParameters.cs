namespace Security.Interfaces.KeyStores
{
    /// <summary>
    /// What KeyStoreFactory needs to open one key store: the configuration, the store's label,
    /// the catalog location and the protection of the private keys.
    /// </summary>
    public class KeyStoreParameters
    {
        public KeyStoreParameters(KeyStoreConfiguration configuration)
        {
            Configuration = configuration;
        }

        public KeyStoreConfiguration Configuration { get; }
        public string Label { get; set; }
        public string Path { get; set; }
        public string RemoteLocation { get; set; }
        public IProtectionFactory ProtectionFactory { get; set; }
        public bool EnableOuterProtection { get; set; }

        public KeyStoreParameters Clone() => (KeyStoreParameters)MemberwiseClone();
    }
}
