/*
 * Attribute that takes a SecuritySerializationIdentifier and passes its integer value to
 * BERSerializationAttribute.
 */
using Serialization;

namespace Security.Serialization
{
	class BERProtocolSerializationAttribute : BERSerializationAttribute
	{
		public BERProtocolSerializationAttribute(SecuritySerializationIdentifier id) : base((int)id) { }
	}
}
