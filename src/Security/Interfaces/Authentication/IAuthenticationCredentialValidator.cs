namespace Security.Interfaces.Authentication
{
    /// <summary>
    /// Validador de credenciales
    /// </summary>
    public interface IAuthenticationCredentialValidator
    {

        /// <summary>
        /// Acepta la credencial
        /// </summary>
        bool AcceptCredential(object credential);
    }
}
