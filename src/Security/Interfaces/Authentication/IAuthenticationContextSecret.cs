using Security.Authentication;

namespace Security.Interfaces.Authentication
{
    /// <summary>
    /// Lógica de protección de conflictos
    /// </summary>
    public interface IAuthenticationContextSecret : IAuthenticationContext2
    {
        /// <summary>
        /// Secret key produced by the authentication.
        /// </summary>
        Key Secret { get; }
    }
}
