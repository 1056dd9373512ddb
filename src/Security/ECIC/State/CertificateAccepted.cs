namespace Security.ECIC.State
{
    /// <summary>
    /// Certificate has been presented with the last accept value.
    /// </summary>
    public class CertificateAccepted : CertificateState
    {
        /// <summary>
        /// Not a key-available state, so the key is not exposed until a further validation.
        /// </summary>
        public CertificateAccepted()
        {
        }
    }
}
