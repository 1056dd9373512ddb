/*
 * Contract for a pairing handle in an open-identity flow. It exposes the acceptor and inviter and
 * carries redirect, state, device and service strings. It also offers steps for choosing and
 * resetting the acceptor, password challenge and verification, token checks, activation and
 * session commitment.
 */
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using Communication.Server.DIGID.Commands;

namespace Communication.Server.DIGID.Abstract
{
	public interface IOpenIdentityPairingHandle : IPairingHandle
	{
		OpenIdentityPrincipalInfo Acceptor { get; }
		OpenIdentityInvitation Inviter { get; }

		string OriginalURI { get; set; }
		string RedirectURI { get; set; }
		string UserState { get; set; }
		string DeviceCID { get; set; }
		string ServiceName { get; set; }

		void ServiceApplyResolver(IPairingLocationResolver resolver);
		void AcceptorInquiry(string identifierorlocator);
		void AcceptorReset();
		void AcceptorSelect(object selector);
		void AcceptorToken(object authentication);
		void PasswordChallenge(object commitment, object purpose);
		void PasswordVerify(object verifier);
		void VerifyToken();
		void ActivateOptions();
		void ActivateRequest(string argument);
		void ActivateConfirm(string argument);
		void SessionCommitment();

	}
}
