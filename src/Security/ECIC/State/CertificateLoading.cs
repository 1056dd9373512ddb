/*
 * Marker state held while a certificate body is being deserialized.
 */
namespace Security.ECIC.State
{
    public class CertificateLoading : CertificateState
    {
        public CertificateLoading()
        {
        }
    }
}
