namespace Security.KeyStores
{
    /// <summary>
    /// A key waiting to be written to the catalog when the method context ends.
    /// </summary>
    public class KeyInsertIntoCatalog : KeyPersistState, IKeyStateQueueToCatalog
    {
    }
}
