/*
 * Loads from either a translated asset or a FILE path. Exactly one of the two forms is parsed into
 * Source.
 */
using Common;

namespace QUASADEX.Commands.Session
{
    [SyntaxSpecification(@"
        (
            asset . Source = Translate($) .
        |
            FILE NamespacePathSpecifier . Source = $ .
        )
    ")]
    public class SessionLoadCommand : SessionCommand
    {
        public object Source;
    }
}
