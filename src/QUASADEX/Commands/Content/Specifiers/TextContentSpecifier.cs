/*
 * Text content with an optional content type, parsed from a string plus an optional FORMAT clause.
 * XmlContentSpecifier and HtmlContentSpecifier build on it.
 */
namespace QUASADEX.Commands.Content.Specifiers
{
	[Common.SyntaxSpecificationAttribute("\r\n        general-string . Text = $ .\r\n        [\r\n            FORMAT ContentType . ContentType = $ .\r\n        ]\r\n    ")]
	[QUASADEX.Attributes.SerializationSyntaxAttribute((QUASADEX.Attributes.SyntaxIdentifier)0x4)]
	public class TextContentSpecifier : QUASADEX.Commands.ContentSpecifier
	{
		[QUASADEX.Attributes.SerializationSyntaxAttribute(0x10L)]
		public string Text;

		public TextContentSpecifier()
		{
		}

		public TextContentSpecifier(string text, QUASADEX.ContentType stype = null)
		{
			this.Text = text;
			this.ContentType = stype;
		}

		/// <summary>
		/// Uses the runtime type name, so subclasses print under their own name. With no content
		/// type the parentheses are empty, for example HtmlContentSpecifier().
		/// </summary>
		public override string ToString()
		{
            System.Type type = this.GetType();
            QUASADEX.ContentType contentType = this.ContentType;
            return type.Name + "(" + ((contentType != null) ? contentType.ToString() : null) + ")";
		}
	}
}
