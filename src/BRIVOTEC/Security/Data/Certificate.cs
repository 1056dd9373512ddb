using System;
using System.Linq;
using Common;

namespace BRIVOTEC.Security.Data
{
    /// <summary>
    ///     Represents a CUBE certificate, based on X509 but using an alternate, simpler layout.
    /// </summary>
    public class Certificate
    {
        /// <summary>
        ///     A string serialization.
        /// </summary>
        public override string ToString() => String.Join(":", 
            Subject.NetworkName, Subject.PublicKey, Disposition);

        /// <summary>
        ///     A debug string serialization.
        /// </summary>
        public string ToDebugString() => $"{Subject?.ToString()} $ ({Signatures.Select(s => (s.PublicKey ?? Subject.PublicKey).KeyIdentifier).ToSeparatorList()})";

        /// <summary>
        ///     This certificate's disposition.
        /// </summary>
        public CertificateDisposition Disposition;

        /// <summary>
        ///     This certificate's subject.
        /// </summary>
        public Subject Subject;

        /// <summary>
        ///     A list of signatures.
        /// </summary>
        public Signature[] Signatures;
    }
}
