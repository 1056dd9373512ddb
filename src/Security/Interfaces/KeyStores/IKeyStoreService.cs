namespace Security.Interfaces.KeyStores
{
    /// <summary>
    /// A service that a key store offers through GetService; the derived interfaces name the
    /// operations.
    /// </summary>
    public interface IKeyStoreService
    {
    }
}
