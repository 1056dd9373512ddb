namespace BRIVOTEC.Security.Abstract
{
    /// <summary>
    /// Represents one side of an authentication exchange.
    /// </summary>
    public interface IAuthenticationContext
    {
        /// <summary>
        /// Derives a session key from the shared secret and the tweak.
        /// </summary>
        byte[] DeriveSessionKey(byte[] tweak);
    }
}
