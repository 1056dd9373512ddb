/*
 * Key-store service for a certificate exchange: starting, issuing, receiving and accepting a
 * certificate, loading one under an issuer key, and checking a signature over data.
 */
using System;
using static Security.Interfaces.KeyStores.IKeyStoreService;

namespace Security.Interfaces.KeyStores
{
    public interface IECIC : IKeyStoreService
    {
        Key LoadCertificate(Key issuer, Byte[] gamma, Byte[] data);

        void BeginCertificate(Key cckey, out Key gamma, out Key k);
        Byte[] IssueCertificate(Byte[] data, Key k, Key cakey);

        Key ReceiveCertificate(Byte[] data, Key cckey, Byte[] s);

        Byte[] AcceptCertificate(Byte[] data, Key key);

        bool VerifySignature(Byte[] data, Key key, Byte[] signature);
    } // IECIC

} // Security.Interfaces.KeyStores
