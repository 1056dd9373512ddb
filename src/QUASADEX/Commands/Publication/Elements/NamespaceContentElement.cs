/*
 * Binds namespace content given in one of three forms: a translated identifier, a number converted
 * by MakeLong, or the result of a FROM command with a namespace result. The value is stored in the
 * inherited Content.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Publication.Elements
	{
	/// <summary>
	/// Represents the content element that binds namespace content.
	/// </summary>
	[SyntaxSpecification(@"
        (
            identifier-with-suffix . Content = Translate($) .
        |      
            number . Content = MakeLong($) .
        |
            FROM ICommandWithNamespaceResult . Content = $ .
        )
    ")]
	[SerializationSyntax( SyntaxIdentifier.NamespaceContent )]
	public class NamespaceContentElement : Abstract.PublicationContentElement
		{
		#region Public Constructors

		public NamespaceContentElement()
			{
			}

		/// <summary>
		/// Sets Content directly for elements built in code instead of parsed.
		/// </summary>
		public NamespaceContentElement( object content)
			{
			Content = content;
			}
		#endregion Public Constructors
		}
	}
