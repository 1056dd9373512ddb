/*
 * Wraps an inner content specifier with an encapsulation method and a list of cryptograms,
 * serialized as members 0x10 to 0x12. The member numbers do not follow field order. Cryptograms
 * starts empty.
 */
namespace QUASADEX.Commands.Content.Specifiers
{
	[QUASADEX.Attributes.SerializationSyntaxAttribute((QUASADEX.Attributes.SyntaxIdentifier)0x17)]
	public class EncapsulatedContentSpecifier : QUASADEX.Commands.ContentSpecifier
	{
		[QUASADEX.Attributes.SerializationSyntaxAttribute(0x10L)]
		public object EncapsulationMethod;

		[QUASADEX.Attributes.SerializationSyntaxAttribute(0x12L)]
		public QUASADEX.Commands.ContentSpecifier Content;

		[QUASADEX.Attributes.SerializationSyntaxAttribute(0x11L)]
		public System.Collections.Generic.List<object> Cryptograms = new System.Collections.Generic.List<object>();
	}
}
