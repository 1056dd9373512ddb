namespace Security.KeyStores
{
    /// <summary>
    /// A key that the catalog holds.
    /// </summary>
    public class KeyPersisted : KeyAvailableState
    {
    }
}
