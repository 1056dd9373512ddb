/*
 * Starting state that permits AddChainEntry and is the only state Load accepts.
 */
namespace Security.ECIC.State
{
    public class CertificateInitial : CertificateState, CanAddChainEntry
    {
        public CertificateInitial()
        {
        }
    }
}
