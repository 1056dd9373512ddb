/*
 * Declares an empty credential method registered for BER protocol serialization.
 */
using Security.Serialization;

namespace Security.Methods
{
	[BERProtocolSerialization(SecuritySerializationIdentifier.CryptokiMethodIdentifier)]
	internal class CryptokiMethod : CredentialMethod
	{
	}
}
