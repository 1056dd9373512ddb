namespace Security.Interfaces.KeyStores
{
    /// <summary>
    /// Marks a key store built on the catalog-backed KeyStore base class.
    /// </summary>
    public interface IKeyStore2
    {
    }
}
