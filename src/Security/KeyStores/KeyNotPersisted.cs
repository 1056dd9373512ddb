namespace Security.KeyStores
{
    /// <summary>
    /// A key with an identifier that the catalog does not hold.
    /// </summary>
    public class KeyNotPersisted : KeyAvailableState
    {
    }
}
