namespace Security.KeyStores
{
    /// <summary>
    /// A key removed from the catalog and the store.
    /// </summary>
    public class KeyDeleted : KeyPersistState
    {
    }
}
