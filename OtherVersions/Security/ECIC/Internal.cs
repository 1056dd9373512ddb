/*
 * Lists the types the ECIC BER serializer can read and write, and carries per-entry constraints in
 * validation events.
 */
using Common;
using Serialization;
using Security.Methods;
using Security.Serialization;
using System;
using System.Collections.Generic;
using Security.ECIC.Elements;

namespace Security.ECIC
{
public class ECICNetworkTypeSet : ITypeSet {

    public IEnumerable<Type> GetTypes()
    {
        yield return typeof(CertificateMethod);
        yield return typeof(ECICertificateMethod);
        yield return typeof(Constraint);
        yield return typeof(ValidityPeriodConstraint);
        yield return typeof(ExternalConstraint);
        yield return typeof(NoticeConstraint);
        yield return typeof(LegacyFormatConstraint);
        yield return typeof(ServiceEndPointConstraint);
        yield return typeof(ClassConstraint);
        yield return typeof(ImplicitCertificate);
        yield return typeof(CertificateBody);
        yield return typeof(EcicP256Sha256CertificateMethod);
    }
}

/// <summary>
/// shrink wrap for [ValidationEventArgs] for ECIC.
/// </summary>
public class ECICValidationEventArgs: ValidationEventArgs {
    /// <summary>
    /// Set to the entry's constraints before the event fires; a handler that sets Handled may
    /// replace it with the list to be checked.
    /// </summary>
    public IEnumerable<Constraint> Constraints;
}
}
