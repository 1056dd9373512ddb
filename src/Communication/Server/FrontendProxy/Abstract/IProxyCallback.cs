using System;

namespace Communication.Server.FrontendProxy.Abstract
{
    /// <summary>
    /// Defines frontend proxy callback methods.
    /// </summary>
    public interface IProxyCallback
    {
        /// <summary>
        /// Look up existing session given sender or create new one.
        /// </summary>
        /// <param name="sender">Message sender.</param>
        /// <param name="factory">To create new session.</param>
        /// <returns>Existing or newly created session.</returns>
        Session LookupSession(Listener listener, object sender, Func<Listener, object, Session> factory);

        /// <summary>
        /// Handle session reporting.
        /// </summary>
        void ReportSession(Session session, BufferDirection which, bool pending);

        /// <summary>
        /// Schedule session for termination.
        /// </summary>
        void TerminateSession(Session session, object reason, Exception error);
    }
}
