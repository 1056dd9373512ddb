/*
 * Marker state after a successful load that implements no capability interface.
 */
namespace Security.ECIC.State
{
    public class CertificateLoaded : CertificateState
    {
        public CertificateLoaded()
        {
        }
    }
}
