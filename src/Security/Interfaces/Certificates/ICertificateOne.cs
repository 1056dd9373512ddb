/*
 * Extends a certificate with a disposition, its encoded bytes, an untyped body and service lookup.
 */
using System;
using Security;

namespace Security.Interfaces.Certificates
{
    public interface ICertificateOne : ICertificate, IServiceProvider
    {
        CertificateDisposition Disposition { get; }
        byte[] GetEncodedCertificate();
        object GetBody();
	}
}
