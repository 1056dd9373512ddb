/*
 * Declares the validated state, a ready state that also implements CanIssueCertificate and
 * PublicKeyAvailable.
 */
using Serialization;
using Security;
using Security.Extensions;
using Security.Interfaces;

namespace Security.ECIC.State
{
	internal class CertificateValidated : CertificateReady, CanIssueCertificate, PublicKeyAvailable
    {
        public CertificateValidated()
        {
        }
    }
}
