using Security.Interfaces.KeyStores;

namespace Security.Interfaces.Catalogs
{
    /// <summary>
    /// The attribute kinds a catalog knows; they are the numbers of the key store's KeyAttribute.
    /// </summary>
    public static class CatalogAttributeKind
    {
        public const int X509Certificate = (int)KeyAttribute.Certificate;
    }
}
