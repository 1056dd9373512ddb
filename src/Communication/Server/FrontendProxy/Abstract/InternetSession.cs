/*
 * Base for IP-based sessions; it passes the client endpoint up, and Session casts it to
 * IPEndPoint.
 */
using System.Net;

namespace Communication.Server.FrontendProxy.Abstract
{
    /// <summary>
    /// Represents Internet-based session.
    /// </summary>
    internal abstract class InternetSession : Session
    {
        protected InternetSession(Listener parent, EndPoint client)
            : base(parent, client)
        { }
    }
}
