/*
 * Abstract base for certificate methods. Only subclasses can construct it.
 */
namespace Security.Methods
{
    public abstract class CertificateMethod: SecurityMethod
    {
        protected CertificateMethod()
        {
        }
    }
}
