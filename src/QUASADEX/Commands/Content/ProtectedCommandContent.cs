/*
 * Command content holding an opaque byte array, serialized as member 1 under its syntax
 * identifier.
 */
namespace QUASADEX.Commands.Content
{
	[QUASADEX.Attributes.SerializationSyntaxAttribute((QUASADEX.Attributes.SyntaxIdentifier)0x18)]
	public class ProtectedCommandContent : QUASADEX.Commands.Content.CommandContent
	{
		[QUASADEX.Attributes.SerializationSyntaxAttribute(1L)]
		public byte[] Content;
	}
}
