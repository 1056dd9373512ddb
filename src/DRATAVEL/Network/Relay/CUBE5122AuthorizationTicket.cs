/*
 * Authorization ticket for a caller that presented a registered access token over an authenticated
 * session: it always reports authenticated, takes user name and key identifier from the contingent
 * ticket, and uses its base-32 ticket key as session identifier.
 */
using BRIVOTEC.Components.Security;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;

using DRATAVEL.Security;

using Common;

namespace DRATAVEL.Network.Relay
{
    internal class CUBE5122AuthorizationTicket : IAuthorizationTicket
    {
        IContingentAccessTicket _cat;
        AuthenticationSession _session;

        public bool IsAuthenticated => true;
        public string AuthenticationMethod { get; } = "R5161-19:CRRP";
        public string KeyIdentifier => _cat.UserKey.KeyIdentifier;
        public string SessionIdentifier { get; }
        public string UserName => _cat.UserName;

        public CUBE5122AuthorizationTicket(IContingentAccessTicket cat, AuthenticationSession session)
        {
            _cat = cat;
            _session = session;
            SessionIdentifier = cat.TicketKey.ToBase32();
        }
    }
}
