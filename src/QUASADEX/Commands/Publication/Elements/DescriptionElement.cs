/*
 * Declares a sealed package description element whose Content comes from one of three grammar
 * branches: a FROM command yielding a namespace or stream result, a translated suffixed
 * identifier, or a content specifier.
 */
using Common;
using QUASADEX.Attributes;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Language.Syntax;

namespace QUASADEX.Commands.Publication.Elements
	{
	[SyntaxSpecification(@"
        (
            FROM 
            (
                ICommandWithNamespaceResult . Content = $ .
            |
                ICommandWithStreamResult . Content = $ .
            )  
        |
            identifier-with-suffix . Content = Translate($) .
        |
            ContentSpecifier . Content = $ .
        )
    ")]
	[SerializationSyntax(SyntaxIdentifier.DescriptionElement)]
	public sealed class DescriptionElement : Abstract.PublicationContentElement,IPackageElement
		{
		}
	}
