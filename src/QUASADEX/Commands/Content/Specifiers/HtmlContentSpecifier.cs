/*
 * XML-derived text specifier for HTML, parsed from a single string through MakeString. The
 * constructor stores the text and the optional content type in inherited fields.
 */
namespace QUASADEX.Commands.Content.Specifiers
{
    [Common.SyntaxSpecificationAttribute(@"
        general-string . Text = MakeString($) .
    ")]
	[QUASADEX.Attributes.SerializationSyntaxAttribute((QUASADEX.Attributes.SyntaxIdentifier)0x11e)]
	public class HtmlContentSpecifier : QUASADEX.Commands.Content.Specifiers.XmlContentSpecifier
	{
		public HtmlContentSpecifier()
		{
		}

		public HtmlContentSpecifier(string html, QUASADEX.ContentType stype = null)
		{
			this.Text = html;
			this.ContentType = stype;
		}
	}
}
