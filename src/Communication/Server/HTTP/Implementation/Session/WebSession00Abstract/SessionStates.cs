using Communication.Interfaces;

namespace Communication.Server.HTTP.Implementation.Session.WebSession00Abstract
{
    /// <summary>
    /// States of a web session. The machine compares states by type, so setting a state of the
    /// type already current changes nothing.
    /// </summary>
    public abstract class SessionState
    {
        public override string ToString() => GetType().Name;
    }

    /// <summary>
    /// A state in which the session waits for requests; upgrade waiters are released on entering
    /// one.
    /// </summary>
    public interface IIdleSessionState { }

    /// <summary>
    /// A state in which an attached manifest is taken.
    /// </summary>
    public abstract class AcceptManifestSessionState : SessionState { }

    public class InitialSessionState : SessionState { }

    /// <summary>
    /// A new session that has not been persisted yet.
    /// </summary>
    public class BlankSessionState : AcceptManifestSessionState { }

    /// <summary>
    /// A session created for an identifier found in storage; its manifest is loaded once the
    /// manager has added it.
    /// </summary>
    public class LoadPendingSessionState : AcceptManifestSessionState { }

    public class ManifestNotFoundSessionState : AcceptManifestSessionState, IIdleSessionState { }

    public class ReadySessionState : SessionState, IIdleSessionState { }

    /// <summary>
    /// Credentials are being installed off the event loop.
    /// </summary>
    public class UpgradeSessionState : SessionState { }

    public class PairingSessionState : SessionState { }

    public abstract class AuthenticatedSessionState : SessionState, IIdleSessionState
    {
        public readonly SessionAuthenticationData SAD;
        protected AuthenticatedSessionState(SessionAuthenticationData sad) { SAD = sad; }
    }

    public class IdentifiedSessionState : AuthenticatedSessionState
    {
        public IdentifiedSessionState(SessionAuthenticationData sad) : base(sad) { }
    }

    /// <summary>
    /// The manager has let the session go; it takes no more work.
    /// </summary>
    public class UnloadedSessionState : SessionState { }
}
