namespace DRATAVEL.Data
{
    /// <summary>
    /// The host's answer to an authentication step; null data when the exchange is complete.
    /// </summary>
    public class AuthenticationResponse
    {
        public byte[] Data;
    }
}
