namespace Security.ECIC.State
{
    /// <summary>
    /// Certificate has been fully validated
    /// and is ready to issue or to accept.
    /// </summary>
    class CertificateValidated : CertificateReady, CanIssueCertificate, PublicKeyAvailable
    {
        /// <summary>
        /// The only state that exposes the public key and allows issue.
        /// </summary>
        public CertificateValidated()
        {
        }
    }
}
