/*
 * Abstract certificate method subtype for X509 certificates, with no state.
 */
namespace Security.Methods
{
    public abstract class X509CertificateMethod: CertificateMethod
    {
        protected X509CertificateMethod()
        { }
    }
}
