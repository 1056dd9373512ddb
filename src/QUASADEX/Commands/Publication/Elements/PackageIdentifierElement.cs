/*
 * Identifies a package by domain, name and a binary unique value. These are serialized under tags
 * 1 to 3 and rendered by the publication record HTML converter.
 */
using QUASADEX.Attributes;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Publication.Elements
	{
   [HtmlConverter( "PublicationRecordToHtmlConverter" ) ]
	[SerializationSyntax(SyntaxIdentifier.PackageIdentifierElement)]
    public class PackageIdentifierElement : PublicationElement
		{
		[SerializationSyntax(1)]
		public string Domain;

		[SerializationSyntax(2)]
		public string Name;

		/// SHA1 hash of the source digital certificate.
		[SerializationSyntax(3)]
		public BinaryIdentifier Unique;
		}
	}
