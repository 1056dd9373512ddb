namespace Security.ECIC.State
{
    /// <summary>
    /// Issue has completed and the resulting certificate is saved
    /// for presentation to the acceptor.
    /// </summary>
    class CertificateIssued : CertificateState
    {
        /// <summary>
        /// No method leaves this state, so the certificate cannot issue again.
        /// </summary>
        public CertificateIssued()
        {
        }
    }
}
