using Security.Authentication;
using System;

namespace Security.Interfaces.Authentication
{
    /// <summary>
    /// Lógica de protección de conflictos
    /// </summary>
    public interface IAuthenticationContext : IAuthenticationContext2
    {
        /// <summary>
        /// Información de log
        /// </summary>
        AuthenticationSessionInfo SessionInfo { get; }

        /// <summary>
        /// Completar autenticación
        /// </summary>
        void Complete(object usersession);

        /// <summary>
        /// Añade un servicio
        /// </summary>
        void AddService(Type servicetype, object service);


        /// <summary>
        /// Obtener la protección
        /// </summary>
        ISecurityProtocolProtection GetProtection();
    }
}
