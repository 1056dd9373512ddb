namespace Security.Interfaces.Authentication
{
    /// <summary>
    /// Variant whose completion takes an explicit session id and session.
    /// </summary>
    public interface IAuthenticationContextCompletion : IAuthenticationContext2
    {
        /// <summary>
        /// Completa el contexto
        /// </summary>
        /// <param name="sessionid">Identificador de sesión. De no especificarse, se asume que no hay sesión asociada</param>
        /// <param name="session">Sesión. Es un parámetro opcional</param>
        /// <param name="acceptdevice">¿Acepta el dispositivo?</param>
        void Complete(byte[] sessionid = null, object session = null, bool acceptdevice = false);

    }
}
