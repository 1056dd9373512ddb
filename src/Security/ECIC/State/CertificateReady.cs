namespace Security.ECIC.State
{
    /// <summary>
    /// Certificate is in good standing and ready for use.
    /// </summary>
    abstract class CertificateReady : CertificateState
    {
        /// <summary>
        /// The Disposition property reports ready for any subclass.
        /// </summary>
        protected CertificateReady()
        {
        }
    }
}
