/*
 * Carries one certificate check to the validator, which reads Native and PolicyErrors and sets
 * Accepted to true only when PolicyErrors is None.
 */
using Common;

using Security.Interfaces.Certificates;

using Security.X500;

using Serialization.BER;

using Security.X509;


using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


using System.Diagnostics.CodeAnalysis;
using Security.Interfaces;

namespace Security.X509
{
    public class X50XValidationEventArgs 
    {
        public bool Accepted;
        public X50XCertificate Certificate;
        public X509Certificate Native;
        public X509Chain Chain;
        public System.Net.Security.SslPolicyErrors PolicyErrors;
    }
}
