/*
 * Concrete X509 certificate method with no state or behaviour of its own.
 */
namespace Security.Methods
{
    public class DotNetX509CertificateMethod: X509CertificateMethod
    {
        public DotNetX509CertificateMethod()
        {
        }
    }
}
