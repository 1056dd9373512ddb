namespace Security.ECIC.State
{
    /// <summary>
    /// Certificate is held for critical issue.
    /// </summary>
    class CertificateIssueing : CertificateState, CanAddChainEntry
    {
        /// <summary>
        /// Allows an entry to be added, which Issue relies on to finish.
        /// </summary>
        public CertificateIssueing() : base()
        {
        }
    }
}
