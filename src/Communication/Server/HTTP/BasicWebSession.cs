/*
 * A browser session that adds nothing to its base and passes the manager and ID straight through.
 */
using Communication.Interfaces;
using Communication.Server.HTTP.Implementation.Session;
using Security.Interfaces;

namespace Communication.Server.HTTP
{
	public class BasicWebSession : WebSession0Z
	{
	public BasicWebSession( IWebSessionManager manager, byte[] id ) : base( manager, id ) {}

	}
}
