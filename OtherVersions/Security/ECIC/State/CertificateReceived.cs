/*
 * Declares the internal received-certificate state, which implements CanAcceptCertificate as the
 * accept-pending state also does.
 */
using Serialization;
using Security;
using Security.Extensions;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.ECIC;
using Security.ECIC.Elements;

namespace Security.ECIC.State
{
	internal class CertificateReceived : CertificateState, CanAcceptCertificate
    {
        public CertificateReceived() 
        {
        }
    }
}
