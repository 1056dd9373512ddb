/*
 * Content taken from a URL label. A DEFER clause stores MakeLong(1) in Defer, which otherwise
 * stays null.
 */
namespace QUASADEX.Commands.Content.Specifiers
{
    [Common.SyntaxSpecificationAttribute(@"
        LabelSyntax . URL = $ .
        {
            DEFER . Defer = MakeLong(1) .
        }
    ")]
	public class UrlContentSpecifier : QUASADEX.Commands.ContentSpecifier
	{
		[QUASADEX.Attributes.SerializationSyntaxAttribute(0x10L)]
		public object URL;

		[QUASADEX.Attributes.SerializationSyntaxAttribute(0x11L)]
		public object Defer;
	}
}
