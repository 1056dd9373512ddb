using Security.Authentication;

namespace Security.Interfaces.Authentication
{
    /// <summary>
    /// Lógica de protección de conflictos
    /// </summary>
    public interface IAuthenticationContextSession : IAuthenticationContext2
    {
        /// <summary>
        /// Session identifier; the session and its info belong to the same session.
        /// </summary>
        byte[] SessionID { get; }
        object Session { get; }
        AuthenticationSessionInfo SessionInfo { get; }
    }
}
