/*
 * Command node for object creation: a runtime type reference followed by either a parenthesised
 * constructor argument list or a braced initializer list.
 */
namespace QUASADEX.Language.Commands
{
    using Attributes;
    using QUASADEX.Commands;
    using Common;
    using Language.Syntax;

    /// <summary>
    /// The bracketed alternation is optional, so a bare type parses with both argument fields null,
    /// and at most one of the two is ever set.
    /// </summary>
    [SyntaxSpecification(@"
        RuntimeTypeReference . Type = $ .
        [
            '(' 
                ArgumentListSyntax . ConstructorArguments = $ .
            ')'
        |
            '{'
                InitializerListSyntax . InitializerArguments = $ .
            '}'
        ]
    ")]
    public class CreateObjectCommand : LanguageCommand, ICommandWithResult
    {
        public object Type;
        public ArgumentListSyntax ConstructorArguments;
        public InitializerListSyntax InitializerArguments;
    }
}
