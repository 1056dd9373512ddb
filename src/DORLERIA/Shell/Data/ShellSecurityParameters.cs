namespace DORLERIA.Shell.Data
{
    public class ShellSecurityParameters
    {
        /// <summary>
        /// File to encrypt or decrypt with the password below.
        /// </summary>
        public string FileName;

        /// <summary>
        /// the password to encrypt or decrypt
        /// </summary>
        /// <remarks>
        /// normally the data type is <see cref = "System.Security.SecureString" />
        /// </remarks>
        public object Password;
    }
}
