/*
 * Lists the types that the ECIC BER type collection is built from: the certificate method types,
 * the constraint base class and each constraint kind, the implicit certificate entry and the
 * certificate body that wraps a whole chain.
 */
using System;
using System.Collections.Generic;

namespace Security.ECIC
{
    /// <summary>
    /// This structure supports serialization of the ECIC implicit
    /// certificate.
    /// </summary>
    public class ECICNetworkTypeSet : Common.ITypeSet
    {
        /// <summary>
        /// This is an iterator, so the sequence is produced lazily and again on each enumeration.
        /// </summary>
        public IEnumerable<Type> GetTypes()
        {
            yield return typeof(Security.Methods.CertificateMethod);

            yield return typeof(Security.Methods.ECICertificateMethod);

            yield return typeof(Elements.Constraint);
            yield return typeof(Elements.ValidityPeriodConstraint);
            yield return typeof(Elements.ExternalConstraint);
            yield return typeof(Elements.NoticeConstraint);
            yield return typeof(Elements.LegacyFormatConstraint);
            yield return typeof(Elements.ServiceEndPointConstraint);
            yield return typeof(Elements.ClassConstraint);

            yield return typeof(Elements.ImplicitCertificate);

            yield return typeof(Elements.CertificateBody);

            yield return typeof(Security.Methods.EcicP256Sha256CertificateMethod);
        }
    }
}
