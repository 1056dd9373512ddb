/*
 * Extends the ECIC certificate with the steps that build one. These are adding chain entries,
 * issuing from a key, constraints and CA key with output bytes s, receiving from cckey and s to
 * obtain a key, and accepting with a private key. Of these, CertificateAuthority.Issue calls only
 * AddChainEntry.
 */
using System;
using System.Collections.Generic;
using Security;
using Security.ECIC;
using Security.ECIC.Elements;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Extensions;
using Common;

namespace Security.Interfaces.Certificates
{
    public interface IECICertificateTemplate : IECICertificate
    {
        ICertificate Accept(IServiceProvider principal, Key privatekey);
        void AddChainEntry(ImplicitCertificate entry);
        void Issue(IServiceProvider principal, string sn, Key cckey, IEnumerable<Constraint> cns, Key cakey, out byte[] s);
        Key ReceiveCertificate(IServiceProvider sp, Key cckey, byte[] s);
    }
}
