namespace Security.KeyStores
{
    /// <summary>
    /// A key waiting to be removed from the catalog when the method context ends.
    /// </summary>
    public class KeyDeleteFromCatalog : KeyPersistState, IKeyStateQueueToCatalog
    {
    }
}
