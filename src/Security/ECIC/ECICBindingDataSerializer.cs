using Common;
using Security.ECIC.Elements;
using Security.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Security.ECIC
{
    /// <summary>
    /// Binding data serializer for ECIC X509 security module.
    /// </summary>
    public class ECICBindingDataSerializer
    {
        /// <summary>
        /// Get or set the binding data serializer.
        /// </summary>
        public ISecurityProtocolSerializer Serializer { get; set; }

        public ECICBindingDataSerializer()
        {
            Serializer = new ECICBERSerializer();
        }

        /// <summary>
        /// Encode the binding structure for signature or accept of an ECIC certificate.
        /// </summary>
        /// <remarks>
        /// This structure supplies a subset of the information encoded in a full certificate.
        /// The implicit certificate (copy) given to this function be guaranteed to remain untouched.
        /// </remarks>
        /// <param name="entry">Certificate entry from which to binding data is to be encoded.</param>
        /// <param name="signers">Constraint signer  to include in encoding.</param>
        /// <returns></returns>
        public byte[] EncodeBindingData( ImplicitCertificate entry, ConstraintSigners signers )
        {
            // Serializes a filtered copy, so the caller's entry is never changed.
            return Serializer.Serialize( CloneToBeSigned( entry, signers ) );
        }

        ImplicitCertificate CloneToBeSigned( ImplicitCertificate entry, ConstraintSigners signers )
        {
            ImplicitCertificate clone = new ImplicitCertificate();

            clone.UPN = entry.UPN;
            clone.Gamma = entry.Gamma;

            // The accept value is left out of the clone, so an accept never signs itself.
            clone.Constraints.AddRange( from c in entry.Constraints where IsSignedBy( c, signers ) select c );

            return clone;
        }

        bool IsSignedBy( Constraint c, ConstraintSigners signers )
        {
            // Flag test: a constraint marked for both issuer and acceptor is kept for either
            // signer.
            return (c.Signers & signers) != 0;
        }
    }
}
