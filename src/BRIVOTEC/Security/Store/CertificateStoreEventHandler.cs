namespace BRIVOTEC.Security.Store
{
    /// <summary>
    /// Handles a change of a subject's certificate status in a certificate store.
    /// </summary>
    public delegate void CertificateStoreEventHandler(object sender, CertificateStoreEventArgs args);
}
