/*
 * Extends the repository certificate cache with validation of client certificate parameters into a
 * validation result.
 */
using Communication.Server.HTTP.Data;
using DRATAVEL.Security;

namespace DRATAVEL.Network.Abstract
{
    public interface IClientCertificateManager : IRepositoryCertificateCache
    { 
        CertificateValidationResult ValidateCertificate(CertificateValidationParameters p);
    }
}
