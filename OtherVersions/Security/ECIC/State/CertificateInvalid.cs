/*
 * Declares an abstract base for invalid states, plus a signature-invalid state that derives
 * directly from CertificateState rather than from that base.
 */
namespace Security.ECIC.State
{
	internal abstract class CertificateInvalid : CertificateState
    {
		protected CertificateInvalid()
		{
		}
	}

	internal class CertificateAcceptSignatureInvalid : CertificateState
    {
        public CertificateAcceptSignatureInvalid() 
        {
        }
    }
}
