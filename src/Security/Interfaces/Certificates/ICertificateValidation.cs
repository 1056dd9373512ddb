using System;

namespace Security.Interfaces.Certificates
{
    /// <summary>
    /// Untrusted certificates use a different exception type from invalid ones, so callers can
    /// handle trust failures separately.
    /// </summary>
    public interface ICertificateValidation
    {
        event ValidationEventHandler Validation;
        /// <summary>
        /// Validate entire certificate.
        /// All chain entries will be validated.
        /// </summary>
        /// <param name="principal"></param>
        /// <returns>key chain, when validated</returns>
        /// <exception cref="CertificateException">certificate is invalid</exception>
        /// <exception cref="CertificateTrustException">certificates is valid, but not trustworthy (name or constraints)</exception>
        Key[] Validate(IServiceProvider principal);
    }
}
