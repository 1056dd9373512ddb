namespace Security.KeyStores
{
    /// <summary>
    /// A key the store holds and that may be changed; a change is queued for the catalog.
    /// </summary>
    public abstract class KeyAvailableState : KeyPersistState
    {
    }
}
