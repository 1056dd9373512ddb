/*
 * Declares creating a web browser session under a session manager, from either a byte-array id or
 * a SessionManifest.
 */
using Communication.Interfaces;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface IWebSessionFactory
    {
        IWebBrowserSession CreateSession(IWebSessionManager manager, byte[] id);

        IWebBrowserSession CreateSession(IWebSessionManager manager, SessionManifest manifest);
    }
}
