namespace Security.KeyStores
{
    /// <summary>
    /// States whose key is queued for the catalog update.
    /// </summary>
    public interface IKeyStateQueueToCatalog
    {
    }
}
