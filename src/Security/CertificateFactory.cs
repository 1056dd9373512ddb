/*
 * Entry points for making a self-signed ECIC certificate from a key and for parsing an encoded
 * certificate by method.
 */
using Security.ECIC;
using Security.ECIC.Elements;
using Security.Exceptions;
using Security.Extensions;
using Security.Interfaces;
using Security.Interfaces.Certificates;
using Security.Methods;
using System;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace Security
{
public static class CertificateFactory {
    public static ICertificate CreateSelfSignedECICertificate(
        IServiceProvider store, Key key, string upn
    ) {
        store = store ?? throw new ArgumentNullException();
        key   = key ?? throw new ArgumentNullException();
        upn   = upn ?? throw new ArgumentNullException();

        //
        //  Create and issue an ECIC self-signed certificate.
        //
        ICertificate c;

        // Creates a one-entry chain whose Gamma is the key's raw data. It then accepts the chain
        // with the same key, which validates it and signs the acceptor binding data. A second
        // validation stores the keys so GetKey works.
        IECICertificateTemplate cert = new ECICertificateFactory().CreateNew();

        cert.AddChainEntry(
            new ImplicitCertificate() {
                //  This is the root, index 0
                UPN   = upn,
                Gamma = key.RawData,
            }
        );

        c = cert.Accept(store, key);

        c.Validate(store);

        return c;
    }


    public static ICertificate LoadCertificate(byte[] encoded, object certype = null) {
        if (encoded == null) 
            throw new ArgumentNullException(nameof(encoded));

        //-------------------------
        // resolve which method we are well parsing
        certype = certype ?? new EcicP256Sha256CertificateMethod();

        ICertificate c;

        // A null certype becomes EcicP256Sha256CertificateMethod. Loading only parses, so the
        // caller must call Validate before reading keys.
        if (certype is ECICertificateMethod) {
            c = new ECICertificateFactory().Load(encoded);

        } else {
            throw new NotSupportedException("E5251-05: certificate method [" + certype?.ToString() + "] is not supported.");

        } // CertificateMethod resolve.

        return c;
    }
}
}
