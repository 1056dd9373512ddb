namespace Communication.Interfaces
{
    using System;
    using Security;

    /// <summary>
    /// Defines the properties of a manager responsible for creation of web level (IWebBrowserSession) and user-browser level 
    /// (IWebRequest clile) sessions.   The lifetime of a user-browsr level session is relatively short (userui) and a web level session is extended by cookies
    /// set by the browser through signaling.
    /// </summary>
    public interface IWebSessionManager : ISessionManager, ISessionManagerSecurity, IDisposable
    {

        /// <summary>
        /// When true, sessions managed here are not expired by the idle timeout.
        /// </summary>
        bool DisableExpiration { get; set; }


        /// <summary>
        /// set/get the maximum time a web session may remain gone.   When a client returns they may not have knew
        /// it had timestamp synchronization in the interim so this ensures the cookie resurrects at least some sessions.
        /// </summary>
        double SessionIdleTimeout { get; set; }

        /// <summary>
        /// indicates a shutdown is occurring
        /// </summary>
        bool IsShutdownInProgress { get; }

        /// <summary>
        /// This is a service side operation to establish the 'client'.   Generally there will be a connection provider for the 
        /// particular context for a session manager to then create/get a client object from.
        /// </summary>
        /// <returns></returns>
        IWebBrowserSession CreatePairing(Object pairarg);

        /// <summary>
        /// This is the authenticated counterpart of CreateAnonymous; the shape of autharg is left
        /// to the implementation.
        /// </summary>
        IWebBrowserSession CreateAuthenticated(Object autharg);

        /// <summary>
        /// isdefault marks the profile to use when no other host profile matches.
        /// </summary>
        void AddHostProfile(HostProfile profile, bool isdefault);

        /// <summary>
        /// Requests information about a particular host (which may be a well known local or the agent
        /// may simulate a host from network parameters).
        /// </summary>
        /// <param name="host">the name or the local network address of the hsot (must not be null)</param>
        /// <returns>THe profile of the host</returns>
        HostProfile GetHostProfile(string host);

        /// <summary>
        /// Persist stores the whole session, while PersistItem stores a single keyed item.
        /// </summary>
        void Persist (IWebBrowserSession session);

        void PersistItem(IWebBrowserSession session, string key, Object value);

        /// <summary>
        /// Services can be registered by type with a constructor argument, in addition to
        /// ISessionManager.AddService.
        /// </summary>
        void AddService(Type type, Object argument);

        /// <summary>
        /// constructs a clsure (typically to get a task-like object) that will retrieve the item from the data repository
        /// </summary>
        /// <param name="session"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        Object LoadItem(IWebBrowserSession session, string key);

        /// <summary>
        /// Called when there is a significant state change in a session - it is o notify then data repository.  This is not the normal
        /// event as session state changes from http-locally are usually hidden from the repository and expiration does not normally
        /// occur
        /// </summary>
        /// <param name="session"></param>
        void SessionChanged(IWebBrowserSession session);
    }
}
