namespace DRATAVEL.Data
{
    /// <summary>
    /// A registered certificate.
    /// </summary>
    public class CertificateStatus
    {
        public int CertificateID;

        public string KeyIdentifier;
    }
}
