/*
 * Certificate store exposed as an IServiceProvider. It lists certificates, registers one together
 * with a source object, deletes one, and invalidates the whole set.
 */
using System;
using Serialization;

namespace Security.Interfaces.Certificates
{
    public interface ICertificateCollection: IServiceProvider
    {
        ICertificate[] GetCertificates();
        void RegisterCertificate( ICertificate certificate, object source );
        void InvalidateCertificates();
        void DeleteCertificate( ICertificate certificate );
    }
}
