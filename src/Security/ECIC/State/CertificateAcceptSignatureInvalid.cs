namespace Security.ECIC.State
{
    /// <summary>
    /// Signature check was not valid on validation.
    /// </summary>
    class CertificateAcceptSignatureInvalid : CertificateState
    {
        /// <summary>
        /// Entered when an accept signature fails, and no method leaves this state.
        /// </summary>
        public CertificateAcceptSignatureInvalid()
        {
        }
    }
}
