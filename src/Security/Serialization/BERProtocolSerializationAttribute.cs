/*
 * Attribute that passes a SecuritySerializationIdentifier to the base BER serialization attribute
 * as its int value.
 */
using Serialization;

namespace Security.Serialization
{
    public class BERProtocolSerializationAttribute : BERSerializationAttribute
    {
        public BERProtocolSerializationAttribute(SecuritySerializationIdentifier id) : base((int)id)
        {

        }
    }
}
