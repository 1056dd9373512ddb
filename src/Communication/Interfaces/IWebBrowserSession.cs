namespace Communication.Interfaces
{
    using Common;
    using Diagnostics;
    using Security;
    using Security.Interfaces.Authentication;
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// A session is keyed both by the string ID and by the byte-array SessionIdentifier it inherits
    /// from INetworkSession, and it combines the network, authentication and manager lifecycle
    /// contracts.
    /// </summary>
    public interface IWebBrowserSession : INetworkSession, IServiceProvider, IAuthenticationSite, IWebBrowserSessionToManager
    {
        /// <summary>
        /// The identifier of the session (maps to a Cookie or session string)
        /// </summary>
        string ID { get; }

        /// <summary>
        /// State is untyped; StateChanged is the event raised when it changes.
        /// </summary>
        Object State { get; }

        /// <summary>
        /// The profile of the host of the session as discovered or synthesized during the fist http request for the session.
        /// </summary>
        HostProfile Host { get; set; }

        /// <summary>
        /// Indicates that there is no authenticated user associated with the present session.   Anonymous sessions are recommended for 
        /// general/public (non-logged in) access.
        /// </summary>
        bool IsAnonymous { get; }

        /// <summary>
        /// if not anonymous, identifies the username of the client associated with the session.
        /// </summary>
        ISecurityPrincipal ClientIdentity { get; }

        /// <summary>
        /// represents the host entity the client has established an alias with to be identified with the session.
        /// </summary>
        ISecurityPrincipal HostIdentity { get; }

        /// <summary>
        ///  If authenticated, the full username (including optional realm qualification) of the account associated 
        ///  with the real client and the session.
        /// </summary>
        string UPN { get; }

        /// <summary>
        /// If authenticated, holds the name representing the session account as seen by the host (may be encoded as a username)
        /// </summary>
        string LocalUPN { get; }

        /// <summary>
        /// the alias for the local host or the server supporting the browser (the IP or DNS of the server) 
        /// </summary>
        string LocalAlias { get; }

        /// <summary>
        /// changes when there is a change to the expiration time of the session
        /// </summary>
        string ExpirationStatus { get; }

        /// <summary>
        /// set by the manager to indicate an expiration timeout change needs to be persisted
        /// </summary>
        bool ExpirationChanged { set; get; }

        /// <summary>
        /// UTC time the session was created
        /// </summary>
        System.DateTime CreationTime { get; }

        /// <summary>
        /// UTC time of session expiration
        /// </summary>
        System.DateTime ExpirationTime { get; }

        /// <summary>
        /// The creator of the session, maintains some level of security context in support the session (e.g. passwords for reauthentication) in confidentiality
        /// </summary>
        IWebSessionManager Manager { get; }

        /// <summary>
        /// Pairing sessions are the ones created through CreatePairing, and they record the UPN of
        /// the user who started the pairing.
        /// </summary>
        bool IsPairing { get; }

        string PairingInitiatorUPN { get; }

        /// <summary>
        /// contains parameters related to the initation and properties of the session somtimes useful for casettting sessions to persistent storage
        /// </summary>
        SessionManifest Manifest { get; }

        /// <summary>
        /// An inactive session should not be used to serve requests.
        /// </summary>
        bool IsActive { get; }

        event EventHandler StateChanged;

        /// <summary>
        /// Items are keyed by string; GetItem returns an untyped object that the caller must cast.
        /// </summary>
        void SetItem(string key, object argument);

        Object GetItem(string key);

        /// <summary>
        /// This attaches an untyped service object to the session.
        /// </summary>
        void Attach(Object service);

        /// <summary>
        /// establishes an exclusive critical lock on the session.   The completion action (optional) is called always (even when session is not locked) within the 
        /// action.   For clarity, this is not a per-instance mutex, but instead is a mutex on the session itself (i.e. reentrancy from different instances of the
        /// session in a process get the same exclusion).   This method acquires a 'hold' on a session and will serialize the session state - in reentrance case
        /// this may mean simply extending the life of an existing hold.
        /// </summary>
        /// <param name="action"></param>
        void Synchronize(Action action, Action completion=null);

        /// <summary>
        /// Sets a session to an anonymous state (typically from an authenticated or otherwise stateful state
        /// </summary>
        void SetBlank ();

        /// <summary>
        /// returns the session to be held active by a holder (keeps your session alive and stops timers)
        /// </summary>
        /// <returns>an implementation specific hold object - must be returned through ReleaseHold</returns>
        IWebBrowserSessionHold AcquireHold();

        /// <summary>
        /// Each hold obtained from AcquireHold must be passed back here exactly once, or the
        /// session is kept alive indefinitely.
        /// </summary>
        void ReleaseHold(IWebBrowserSessionHold hold);

        /// <summary>
        /// The ttl is a double, presumably in the same units as SessionIdleTimeout.
        /// </summary>
        void IncrementTtl(double ttl);
    }
}
