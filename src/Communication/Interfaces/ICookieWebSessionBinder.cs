/*
 * Declares how a browser session is tied to cookies. The binder binds and releases a session
 * against an untyped stream and agent, adds a header, and finds the session for a request.
 */
using System;
using Communication.Interfaces;
using Common;

namespace Communication.Interfaces
{
    [ObjectFactory(Factory = typeof(CookieSessionBinderfactory))]
    public interface ICookieWebSessionBinder
    {
        void BindCookieSession (IWebBrowserSession session, Object hardstream, Object agent);

        void ReleaseCookieSession (IWebBrowserSession session, Object hardstream, Object agent);

        bool TryGetSession(out IWebBrowserSession session);

        /// <summary>
        /// Unlike the parameterless overload, this lookup is given the incoming stream and agent.
        /// </summary>
        bool TryGetSession(Object hardstreamincoming, Object agentincoming, out IWebBrowserSession session);

        void AddHeader(IWebBrowserSession session, Object hardstreamoriginstream, Object agentincoming);
    }
}
