namespace BRIVOTEC.Security
{
    /// <summary>
    /// Provides arguments for loading a key from a file.
    /// </summary>
    public class SecurityLoadParameters
    {
        /// <summary>
        /// Provides the passphrase of the key.
        /// </summary>
        public string Password;
    }
}
