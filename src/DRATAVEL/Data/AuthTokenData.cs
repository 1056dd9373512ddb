namespace DRATAVEL.Data
{
    /// <summary>
    /// An access token issued at authentication.
    /// </summary>
    public class AuthTokenData
    {
        public string AccessToken;

        public int ExpiresIn;
    }
}
