namespace BRIVOTEC.Security
{
    /// <summary>
    /// Provides arguments for providing a handshake.
    /// </summary>
    public class SecurityEncryptParameters
    {
    }
}
