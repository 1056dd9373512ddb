/*
 * Abstract certificate method subtype for ECI certificates, with no members.
 */
namespace Security.Methods
{
    public abstract class ECICertificateMethod: CertificateMethod
    {
        protected ECICertificateMethod()
        {
        }
    }
}
