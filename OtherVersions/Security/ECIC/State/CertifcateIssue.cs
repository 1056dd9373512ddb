/*
 * Declares two internal certificate states with empty constructors. Of the two, only the issuing
 * state implements CanAddChainEntry, so only it carries the chain-entry capability.
 */
using Common;
using Serialization;
using Security;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Certificates;
using Security.Extensions;
using Security.ECIC;
using Security.ECIC.Elements;

namespace Security.ECIC.State
{
	internal class CertificateIssueing : CertificateState, CanAddChainEntry
    {
        public CertificateIssueing() 
	    {
        }
	}

	internal class CertificateIssued : CertificateState
    {
        public CertificateIssued()
        {
        }
    }
}
