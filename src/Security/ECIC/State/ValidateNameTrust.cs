namespace Security.ECIC.State
{
    /// <summary>
    /// Validate that the server name is trusted for the principal.
    /// </summary>
    class ValidateNameTrust : CertificateState
    {
        /// <summary>
        /// The certificate never sets this state.
        /// </summary>
        public ValidateNameTrust()
        {
        }
    }
}
