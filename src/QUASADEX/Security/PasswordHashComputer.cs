/*
 * Derives a 32-byte password hash with PBKDF2 over 1000 iterations, salted with the username.
 */
using System.Security.Cryptography;
using Security;
using Security.Interfaces.KeyStores;

namespace QUASADEX.Security
{
    public static class PasswordHashComputer
    {
        public static byte[] ComputePH1(byte[] username, byte[] password)
        {
            // The username bytes serve as the salt, so a username shorter than 8 bytes makes this
            // constructor throw.
            var deriver = new Rfc2898DeriveBytes(password, username, 1000);

            return deriver.GetBytes(32);
        }
    }
}
