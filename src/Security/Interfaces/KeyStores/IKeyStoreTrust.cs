/*
 * Reads and sets a trusted flag for each key in the store.
 */
namespace Security.Interfaces.KeyStores
{
    public interface IKeyStoreTrust: IKeyStoreService
    {
        bool IsTrusted( Key key );
        void SetTrusted( Key key, bool trusted );
    }
}
