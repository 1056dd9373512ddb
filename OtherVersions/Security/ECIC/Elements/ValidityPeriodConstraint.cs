/*
 * Declares a constraint that holds a NotBefore and NotAfter time window, with each bound
 * serialized as its own BER field.
 */
using System;
using System.Xml.Serialization;
using Serialization;
using Security.Identifiers;
using Security;
using Security.Serialization;

namespace Security.ECIC.Elements
{
	[BERProtocolSerialization((SecuritySerializationIdentifier)32)]
	public class ValidityPeriodConstraint: Constraint
    {
        [BERSerialization(2)]
        public DateTime NotBefore;

        [BERSerialization(3)]
        public DateTime NotAfter;
    }
}
