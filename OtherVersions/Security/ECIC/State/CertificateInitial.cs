/*
 * Declares public certificate states for the initial, loading, loaded, accept-pending and accepted
 * stages, each with an empty constructor, so each state's abilities come only from the interfaces
 * it lists. The initial and accept-pending states implement CanAddChainEntry, and accept-pending
 * also implements CanAcceptCertificate.
 */
using Common;
using Serialization;
using Security;
using Security.Extensions;
using Security.Interfaces;
using Security.Interfaces.Certificates;
using Security.ECIC;
using Security.ECIC.Elements;
using Security.Interfaces.KeyStores;
using Security.Serialization;

namespace Security.ECIC.State
{
	public class CertificateInitial : CertificateState, CanAddChainEntry
    {
        public CertificateInitial()
		{
		}
	}

	public class CertificateLoading : CertificateState
    {
        public CertificateLoading()
		{
		}
	}

	public class CertificateLoaded : CertificateState
    {
        public CertificateLoaded()
		{
		}
	}

    public class CertificateAcceptPending : CertificateState, CanAcceptCertificate, CanAddChainEntry
    {
        public CertificateAcceptPending() 
        {
        }
    }

    public class CertificateAccepted : CertificateState
    {
        public CertificateAccepted()
        {
        }
    }
}
