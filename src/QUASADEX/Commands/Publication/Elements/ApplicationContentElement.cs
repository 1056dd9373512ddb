/*
 * Defines a content element parsed from a content specifier followed by an optional KEY label. The
 * grammar's setters assign Content and Key.
 */
using Common;
using QUASADEX.Attributes;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Language.Syntax;

namespace QUASADEX.Commands.Publication.Elements
	{
	[SyntaxSpecification(@"
        ContentSpecifier . Content = $ .
        [
            KEY LabelSyntax . Key = $ .
        ]
    ")]
	[SerializationSyntax(SyntaxIdentifier.ApplicationContentElement)]
	public class ApplicationContentElement : Abstract.PublicationContentElement 
		{
		#region Public Fields

		/// <summary>
		/// Tag 16 identifies Key in serialized form. Key stays null when the optional KEY clause is
		/// absent.
		/// </summary>
		[SerializationSyntax(16)]
		public object Key;

		#endregion Public Fields

		#region Public Constructors

		public ApplicationContentElement( )
			{
			}

		#endregion Public Constructors
		}
	}
