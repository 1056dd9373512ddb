/*
 * Frame content given as text and a URI, serialized as members 0x10 and 0x11.
 */
namespace QUASADEX.Commands.Content.Specifiers
{
	public class HtmlFrameContentSpecifier : QUASADEX.Commands.ContentSpecifier
	{
		[QUASADEX.Attributes.SerializationSyntaxAttribute(0x10L)]
		public string Text;

		[QUASADEX.Attributes.SerializationSyntaxAttribute(0x11L)]
		public string URI;
	}
}
