/*
 * Constraint holding NotBefore and NotAfter times, BER-serialized under tags 2 and 3 after the
 * inherited Signers under tag 1.
 */
using Serialization;
using System;

namespace Security.ECIC.Elements
{
    /// <summary>
    /// Legacy validity period constraint.
    /// </summary>
    [Security.Serialization.BERProtocolSerialization( SecuritySerializationIdentifier.ValidityPeriodConstraint )]
    public class ValidityPeriodConstraint : Constraint
    {
        [BERSerialization(2)]
        public DateTime NotBefore;

        [BERSerialization( 3 )]
        public DateTime NotAfter;
    }
}
