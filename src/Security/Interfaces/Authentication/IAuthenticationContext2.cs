using System;

namespace Security.Interfaces.Authentication
{
    /// <summary>
    /// Lógica de protección de conflictos
    /// </summary>
    public interface IAuthenticationContext2 : IServiceProvider
    {
        /// <summary>
        /// Información de log
        /// </summary>
        object Requestor { get; }

        /// <summary>
        /// ¿Está listo el contexto?
        /// </summary>
        bool IsReady { get; }


        /// <summary>
        /// Verifica el contexto de autenticación
        /// </summary>
        /// <returns>Devuelve los parámetros de validación</returns>
        byte[] Process(byte[] m);

        /// <summary>
        /// Deriva la clave
        /// </summary>
        byte[] DeriveKey(byte[] arbitrator = null);

    }
}
