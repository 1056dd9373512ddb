using Security.Interfaces.KeyStores;

namespace Security.Interfaces
{
    /// <summary>
    /// What a security storage needs to open a key store's catalog: its location and label, and
    /// the connection factory of a database catalog.
    /// </summary>
    public class CatalogOpenParameters
    {
        public CatalogOpenParameters(KeyStoreParameters parameters)
        {
            Path = parameters.Path;
            Label = parameters.Label;
        }

        public string Path { get; }
        public string Label { get; }
        public object Factory { get; set; }
    }
}
