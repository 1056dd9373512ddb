namespace DRATAVEL.Data
{
    /// <summary>
    /// The client certificate presented at authentication.
    /// </summary>
    public class AuthRequestParameters : CertificateParameters
    {
        public string ClientIP;
    }
}
