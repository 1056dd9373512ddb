using BRIVOTEC.Security.Abstract;
using Common.X509;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace BRIVOTEC.Security
{
	/// <summary>
	/// Interface definition for a service that provides a client or server as required, with conditional access
	/// services based on the contents of the VsAT payload and preset conditions assigned to the network node
	/// or session.
	/// </summary>
	public interface IContingentTicketProvider
    {
		/// <summary>
		/// Returns a type and strength compliant client certificate whose chain is rooted at the local select CA store.
		/// </summary>
        IContingentAccessTicket AcquireTicket(byte[] accessTicket, IAuthenticationProtocolHost host, X509Certificate2 hostcert, X509Certificate2 clientcert);
	}
}
