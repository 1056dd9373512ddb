/*
 * Carries a publication's qualified name, parsed from a general string converted by MakeString. It
 * is serialized under tag 1 and rendered by the publication record HTML converter.
 */
using QUASADEX.Attributes;
using QUASADEX.Serialization;
using Common;

namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// Represents the qualified name of the publication.
	/// </summary>
	[SyntaxSpecification(@"
        general-string . Name = MakeString($) .
    ")]
	[HtmlConverter( "PublicationRecordToHtmlConverter" ) ]
	[SerializationSyntax(SyntaxIdentifier.QualifiedNameElement)]
	public class QualifiedNameElement : PublicationElement
		{
		#region Public Fields

		[SerializationSyntax(1)]
		public string Name;

		#endregion Public Fields
		}
	}
