/*
 * Adapts a contingent access ticket and its authentication session to an authorization ticket that
 * always reports itself authenticated. User name and key identifier are read from the ticket, and
 * the session identifier is the Base32 form of the ticket key.
 */
using DRATAVEL.Security;
using Common;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;

namespace DRATAVEL.Network.Relay
{
	class CUBE5122AuthorizationTicket : IAuthorizationTicket
	{
		public CUBE5122AuthorizationTicket(IContingentAccessTicket cat, IAuthenticationSession session)
		{
			_cat = cat;
			_session = session;
			SessionIdentifier = cat.TicketKey.ToBase32();
			return;
		}

		public bool IsAuthenticated => true;

		public string AuthenticationMethod => "R5161-19:CRRP";

		public string KeyIdentifier => _cat.UserKey.KeyIdentifier;

		public string SessionIdentifier { get; }

		public string UserName => _cat.UserName;

		private IContingentAccessTicket _cat;

		private IAuthenticationSession _session;
	}
}
