using System;
using System.Collections.Generic;
using Security;
using Security.ECIC;
using Security.ECIC.Elements;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Certificates;
using Security.Extensions;
using Security.Exceptions;
using Common;

namespace Security.Interfaces.Certificates
{
    /// <summary>
    /// An ECIC certificate can act in different MODE of operations.
    /// Prior to have been issued is operates in ISSUE mode, then in ready mode (after having been accepted by the acceptor).
    /// </summary>
    public interface IECICertificate : ICertificateOne, IServiceProvider, ICertificateKey,
        ICertificateValidation, ICertificateChain
    {
        IEnumerable<ImplicitCertificate> Chain { get; }

    }
}
