/*
 * Concrete kinds of name claim. Each has its own serialization identifier, so the encoded form
 * tells trusted, anonymous, group and built-in anonymous names apart.
 */
using Common;
using Security.Serialization;
using Serialization;

namespace Security.Tickets
{
	[BERProtocolSerialization(SecuritySerializationIdentifier.AuthenticatedAnonymousName)]
	public class AuthenticatedAnonymousName : AuthenticatedName
	{
	}

	[BERProtocolSerialization(SecuritySerializationIdentifier.AuthenticatedTrustedName)]
	public class AuthenticatedTrustedName : AuthenticatedName
	{
	}

	[BERProtocolSerialization(SecuritySerializationIdentifier.GroupMembership)]
	public class GroupMembership : AuthenticatedName
	{
	}

	[BERProtocolSerialization(SecuritySerializationIdentifier.AnonymousName)]
	public sealed class AnonymousName : AuthenticatedName
	{
	}
}
