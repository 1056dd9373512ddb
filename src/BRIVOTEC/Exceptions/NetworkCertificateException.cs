/*
 * Offers the three usual exception constructors, including one that wraps an inner exception as
 * its cause.
 */
#region BRIVOTEC.Common/Exceptions/NetworkCertificateException.cs
namespace BRIVOTEC.Exceptions
{
    using System;

    public class NetworkCertificateException : Exception
    {
        public NetworkCertificateException() { }

        public NetworkCertificateException(string message) : base(message)
        {
        }

        public NetworkCertificateException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
#endregion
