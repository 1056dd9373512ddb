/*
 * Plain exception with no Code, built either empty or from a message together with an inner
 * exception.
 */
using System;

namespace DRATAVEL.Exceptions
{
    public class CubeTransactionException : Exception
    {
        public CubeTransactionException()
        {
        }

        public CubeTransactionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
