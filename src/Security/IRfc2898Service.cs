/*
 * Factory-marked service that turns a password and salt into a derived-byte source.
 */
using Common;

namespace Security
{
    [ObjectFactory]
    public interface IRfc2898Service
    {
        IRfc2898Instance DeriveBytes(string password, byte[] salt);
    }
}
