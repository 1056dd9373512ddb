/*
 * Parses a single identifier-with-suffix and stores it, translated, in Argument.
 */
namespace QUASADEX.Commands.Security;

using Common;

[SyntaxSpecification(@"
        (
            identifier-with-suffix . Argument = Translate($) .
        )
    ")]
    public class KeyStoreCollectionSpecifier
    {
        public object Argument;
    }
