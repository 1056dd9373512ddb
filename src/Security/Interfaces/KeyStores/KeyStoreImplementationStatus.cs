namespace Security.Interfaces.KeyStores
{
    /// <summary>
    /// The status that an implementation installer reports on validation; nothing reads a value of it yet.
    /// </summary>
    public enum KeyStoreImplementationStatus
    {
    }
}
