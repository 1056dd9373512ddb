using Common;

namespace Security.Interfaces.Authentication
{
    /// <summary>
    /// Contexto de autenticación que genera credenciales
    /// </summary>
    public interface IAuthenticationContextCredentials : IAuthenticationContext2
    {
        /// <summary>
        /// El usuario que realiza la operación
        /// </summary>
        ISecurityPrincipal Interactor { get; }

        /// <summary>
        /// ¿Está delegado?
        /// </summary>
        bool IsDelegated { get; }

        /// <summary>
        /// ¿Es solo almacenamiento?
        /// </summary>
        bool IsDevice { get; }

        /// <summary>
        /// Usuario local
        /// </summary>
        ISecurityPrincipal Local { get; }

        /// <summary>
        /// Usuario remoto
        /// </summary>
        ISecurityPrincipal Remote { get; }
    }
}
