/*
 * CubeException subtype built from a message, with or without an ErrorStatusCode; without one,
 * Code is Unspecified, and no constructor takes an inner exception.
 */
using DRATAVEL.Exceptions.Abstract;
using DRATAVEL.Data;

namespace DRATAVEL.Exceptions
{
    public class CubeDatabaseException : CubeException
    {
        public CubeDatabaseException(string message)
            : base(message)
        {
        }

        public CubeDatabaseException(string message, ErrorStatusCode code)
            : base(message, code)
        {
        }
    }
}
