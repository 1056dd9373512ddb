/*
 * Plain exception, built empty or from a message; CubeRepositoryFinder throws it when an owner
 * does not match.
 */
using System;

namespace DRATAVEL.Exceptions
{
    public class CubeBindingException : Exception
    {
        public CubeBindingException()
        {
        }

        public CubeBindingException(string message)
            : base(message)
        {
        }
    }
}
