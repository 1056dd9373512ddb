namespace Security.Interfaces.Certificates
{
    /// <summary>
    /// Finds the certificates issued by the authorities with the given key identifiers.
    /// </summary>
    public interface ICertificateCatalog
    {
        ICertificate[] LookupByCA(byte[][] ids);
    }
}
