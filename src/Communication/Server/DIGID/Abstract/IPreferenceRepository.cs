/*
 * Contract for storing preferences per acceptor and inviter pair, creating an access token from a
 * session key, a qualified name and any number of service names, and looking up handshake
 * endpoints for a domain's service.
 */
using QUASADEX.Commands;
using Communication.Server.DIGID.Commands;
using Communication.Server.DIGID.Messages;
using Security.OAuth;
using System.Collections.Generic;

namespace Communication.Server.DIGID.Abstract
{
	public interface IPreferenceRepository
	{
        AcceptorInviterPreference GetAcceptorInviterPreference(string acceptor, string inviter);
        void SetPreference(string acceptor, string inviter, AcceptorPreference preference);
        AccessToken CreateAccessToken(byte[] sessionkey, string qualifiedName, params string[] services);
        List<HandshakeServiceBinding> GetServiceEndPoints(string domain, string service);
    }
}
