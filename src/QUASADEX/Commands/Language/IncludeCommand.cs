/*
 * Holds the source to include: either a file path after FILE or a content specifier, whichever was
 * parsed.
 */
using Common;
using QUASADEX.Attributes;
using QUASADEX.Language.Commands;

namespace QUASADEX.Commands.Language
{
    [SyntaxSpecification(@"
        (
            FILE NamespacePathSpecifier . Source = $ .
        |     
            ContentSpecifier . Source = $ . 
        )
    ")]
    public class IncludeCommand: LanguageCommand
    {
        public object Source;
    }
}
