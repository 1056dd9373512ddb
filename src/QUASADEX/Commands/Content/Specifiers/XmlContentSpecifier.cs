/*
 * Text content specifier subtype for XML, with its own serialization identifier.
 */
namespace QUASADEX.Commands.Content.Specifiers
{
	[QUASADEX.Attributes.SerializationSyntaxAttribute((QUASADEX.Attributes.SyntaxIdentifier)0x3)]
	public class XmlContentSpecifier : QUASADEX.Commands.Content.Specifiers.TextContentSpecifier
	{
	}
}
