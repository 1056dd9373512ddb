/*
 * Plain exception with no Code, built either empty or from a message together with an inner
 * exception.
 */
using System;

namespace DRATAVEL.Exceptions
{
    public class CubeConnectException : Exception
    {
        public CubeConnectException()
        {
        }

        public CubeConnectException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
