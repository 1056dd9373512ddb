using Serialization;
using System;

namespace Security.ECIC.Elements
{
    /// <summary>
    /// This constraint defines legacy binding data formatting.
    /// </summary>
    [Security.Serialization.BERProtocolSerialization( SecuritySerializationIdentifier.LegacyFormatConstraint )]
    class LegacyFormatConstraint : Constraint
    {
        /// <summary>
        /// Its presence alone switches to the legacy binding encoding; the version value is not
        /// read.
        /// </summary>
        [BERSerialization( 2 )]
        public long Version = 0;
    }
}
