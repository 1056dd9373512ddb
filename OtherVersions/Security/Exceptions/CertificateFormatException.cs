/*
 * Exception type carrying only a message, passed unchanged to Exception.
 */
using System;

namespace Security.Exceptions
{
    public class CertificateFormatException : Exception
    {
        public CertificateFormatException(String message) : base(message)
        {
        }
    }
}
