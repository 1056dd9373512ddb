using System;
using Security;
using Identifiers=Security.Identifiers;

namespace Security.Interfaces.Certificates
{
    public interface ICertificateOne : ICertificate, IServiceProvider
    {
        CertificateDisposition Disposition { get; }
        byte[] GetEncodedCertificate();
        object GetBody();
	}
}
