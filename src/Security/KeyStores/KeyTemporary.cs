namespace Security.KeyStores
{
    /// <summary>
    /// A key that is never written to the catalog and cannot be changed.
    /// </summary>
    public class KeyTemporary : KeyPersistState
    {
    }
}
