/*
 * Lists the coarse states reported through the Disposition property of ICertificateOne.
 */
namespace Security.Interfaces.Certificates
{
    public enum CertificateDisposition
    {
        initial,
        invalid,
        accept,
        ready,
        unspecified
    }
}
