/*
 * Declares two exceptions: a trust exception, which can be created without a message, and a format
 * exception, which always requires one.
 */
using System;
using Serialization;
using Security;

namespace Security.Exceptions
{
    public class CertificateTrustException: Exception
    {
        public CertificateTrustException() : base() { }
        public CertificateTrustException(String message): base(message) { }
    }
    
    public class CertificateFormatException : Exception
    {
        public CertificateFormatException(String message): base(message) { }
    }
}
