namespace Security.ECIC.State
{
    /// <summary>
    /// Certificate is no longer valid and cannot be
    /// restored.
    /// </summary>
    abstract class CertificateInvalid : CertificateState
    {
        /// <summary>
        /// No concrete subclass of this is used by the certificate.
        /// </summary>
        protected CertificateInvalid()
        {
        }
    }
}
