/*
 * Reads the certificate class from the class constraint of the subject entry.
 */
using Common;
using Security.ECIC.Elements;
using Security.Exceptions;
using Security.Interfaces;
using System;
using System.Linq;
using ECICertificate = Security.Interfaces.Certificates.IECICertificate;

namespace Security.Extensions
{
public static class IECICertificateExtensions {
    /// <summary>
    /// Extract the ECIC certificate class as a standard default enumeration from the [ClassConstraint]
    /// of the subscriber certificate.
    /// </summary>
    /// <exception cref="CertificateFormatException"></exception>
    public static ECICertificateClass GetCertificateClass(this ECICertificate ecic) {
        // Last is the subject entry; an empty chain throws.
        var entry = ecic.Chain.Last();
        var i     = entry.Constraints.OfType<ClassConstraint>().GetEnumerator();

        // No class constraint gives unspecified. A second one, or an identifier that Enum.TryParse
        // cannot map case-sensitively, throws CertificateFormatException. For example, "device"
        // maps to ECICertificateClass.device.
        if (!i.MoveNext()) 
            return ECICertificateClass.unspecified;

        var cn = i.Current;

        if (i.MoveNext()) 
            throw new CertificateFormatException("E2392-03: trust certificate malformed, found multiple class-constraints.");

        if (!Enum.TryParse<ECICertificateClass>(cn.ClassIdentifier, out var cc))
            throw new CertificateFormatException("E2392-04: trust certificate malformed, class-constraint " + cn.ClassIdentifier.Quote() + " was not supported.");

        return cc;
    }
}
}
