/*
 * Plain exception whose only constructor takes a message and an inner exception.
 */
using System;
namespace DRATAVEL.Exceptions
{
    public class CubeStorageException : Exception
    {
        public CubeStorageException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
