/*
 * Turns encoded certificates into principals, installs a certificate with key material, and
 * validates a certificate.
 */
namespace Security.Interfaces.Principals
{
    public interface IPrincipalCertificates
    {
        ISecurityPrincipal LoadCertificate( byte[] encoded, object context );
        ISecurityPrincipal InstallCertificate( byte[] cert, Key alpha, byte[] s );
        ICertificate ValidateCertificate( ICertificate c );
    }
}
