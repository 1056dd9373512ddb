using System.Linq;

namespace Security.ECIC.State
{
    /// <summary>
    /// The certificate has been received from the issuer.
    /// </summary>
    /// <remarks>
    /// This state indicates the current chain entry is pending accept.
    /// </remarks>
    class CertificateReceived : CertificateState, CanAcceptCertificate
    {
        /// <summary>
        /// Allows Accept; Validate also moves it to accept pending.
        /// </summary>
        public CertificateReceived()
        {
        }
    }
}
