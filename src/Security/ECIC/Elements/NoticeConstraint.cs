using Serialization;
using System;

namespace Security.ECIC.Elements
{
    /// <summary>
    /// This constraint defines a notice or caveat to associate
    /// with a certificate.
    /// </summary>
    [Security.Serialization.BERProtocolSerialization( SecuritySerializationIdentifier.NoticeConstraint )]
    class NoticeConstraint : Constraint
    {
        /// <summary>
        /// No validator exists for this type, so validation only logs a warning.
        /// </summary>
        [BERSerialization( 2 )]
        public String Text = null;
    }
}
