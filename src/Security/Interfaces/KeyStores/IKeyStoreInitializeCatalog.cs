/*
 * Gives a key store the catalog it should use.
 */
namespace Security.Interfaces.KeyStores
{
    public interface IKeyStoreInitializeCatalog
    {
        void UseCatalog(ICatalog catalog);
    }
}
