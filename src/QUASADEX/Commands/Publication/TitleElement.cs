/*
 * Sealed title element whose content is either parsed from a label through SetContentExpression or
 * built in code as plain text. It is serialized and HTML-rendered like the other publication
 * elements.
 */
using Common;
using QUASADEX.Attributes;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Publication.Abstract;
using QUASADEX.ContentTypes.Text;
using QUASADEX.Language.Syntax;

namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// Represents the content element that binds the content specifier objects to a text file.
	/// </summary>
	[SyntaxSpecification(@"
        LabelSyntax . SetContentExpression($) .
    ")]
	[SerializationSyntax(SyntaxIdentifier.TitleElement)]
	[HtmlConverter( "PublicationRecordToHtmlConverter" ) ]
	public sealed class TitleElement : PublicationContentElement
		{
		#region Public Constructors

		public TitleElement()
			{
			}

		public TitleElement(string text)
			{
			// Wraps the text in a TextContentSpecifier tagged as plain text, which becomes
			// Content.
			Content = new TextContentSpecifier( text, new PlainTextContentType() );
			}
		#endregion Public Constructors

		#region Public Methods

		/// <summary>
		/// Shows the content's type name, not the text. After the string constructor this prints
		/// TitleElement(TextContentSpecifier).
		/// </summary>
		public override string ToString() => GetType().Name + "(" + Content?.GetType().Name + ")";
		#endregion Public Methods
		}
	}
