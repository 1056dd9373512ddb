namespace DRATAVEL.Data
{
    /// <summary>
    /// A certificate of the repository and its purpose.
    /// </summary>
    public class RepositoryCertificateStatus
    {
        public string Purpose;

        public byte[] Certificate;
    }
}
