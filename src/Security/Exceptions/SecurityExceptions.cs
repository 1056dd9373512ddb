/*
 * Declares the exception types the security code throws, each built from a message; only
 * ProtectionException also takes an optional inner exception.
 */
using System;

namespace Security.Exceptions
{


    public class CryptogramException : Exception
    {
        public CryptogramException(string message) : base(message)
        {
        }
    }


    public class ProtectionException : Exception
    {
        public ProtectionException(string message, Exception? inner = null)
            : base(message, inner)
        {
        }
    }


    /// <summary>
    /// Declared without an access modifier, so it is internal; UnProtectStream throws it when the
    /// computed authentication tag differs from the one read.
    /// </summary>
    class SecurityAuthenticationException : Exception
    {
        public SecurityAuthenticationException(string message) : base(message)
        {
        }
    }



   


    class SecurityFormatException : Exception
    {
        public SecurityFormatException(string message) : base(message)
        { }
    }


    public class SecuritySerializationException : Exception
    {
        public SecuritySerializationException(string message) : base(message)
        {
        }
    }




}
