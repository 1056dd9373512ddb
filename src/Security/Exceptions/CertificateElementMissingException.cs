/*
 * Exception type carrying only a message, passed unchanged to Exception.
 */
using System;

namespace Security.Exceptions
{
    public class CertificateElementMissingException : Exception
    {
        public CertificateElementMissingException(String message) : base(message)
        {
        }
    }
}
