/*
 * Pending-accept state that permits both Accept and appending further chain entries.
 */
namespace Security.ECIC.State
{
    public class CertificateAcceptPending : CertificateState, CanAcceptCertificate, CanAddChainEntry
    {
        public CertificateAcceptPending()
        {
        }
    }
}
