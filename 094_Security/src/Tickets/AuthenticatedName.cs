using Common;
using Security.Serialization;
using Serialization;

namespace Security.Tickets
{
	/// <summary>
	/// Each subtype carries its own protocol identifier, so the name kind survives encoding.
	/// </summary>
	[BERProtocolSerialization(SecuritySerializationIdentifier.AUTH_ANON_NAME)]
	public class AuthenticatedAnonymousName : AuthenticatedName
	{
	}

	[BERProtocolSerialization(SecuritySerializationIdentifier.AUTH_TRUST_NAME)]
	public class AuthenticatedTrustedName : AuthenticatedName
	{
	}

	[BERProtocolSerialization(SecuritySerializationIdentifier.AUTH_GROUP_MSHIP)]
	public class GroupMembership : AuthenticatedName
	{
	}

	[BERProtocolSerialization(SecuritySerializationIdentifier.ANON_NAME)]
	public sealed class AnonymousName : AuthenticatedName
	{
	}
}
