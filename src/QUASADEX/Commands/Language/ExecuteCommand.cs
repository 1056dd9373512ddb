/*
 * Describes an execute command whose grammar clause repeats freely, so each alternative overwrites
 * Argument and the last one parsed wins. Argument may be a translated identifier, a command
 * result, a file path, a component, content or a command block. ON sets Destination, and a
 * parenthesized list sets AdditionalArguments, which stays null for empty parentheses.
 */
using QUASADEX.Language.Commands;
using QUASADEX.Attributes;

using Common;
using QUASADEX.Interfaces;
using QUASADEX.Language.Syntax;

namespace QUASADEX.Commands.Language
{
    [SyntaxSpecification
    (@"
        {
            identifier-with-suffix . Argument = Translate($) .
        |
            FROM ICommandWithCommandResult . Argument = $ .
        |
            FILE NamespacePathSpecifier . Argument = $ .
        |
            COMPONENT ComponentSpecifier . Argument = $ .
        |
            ContentSpecifier . Argument = $ . 
        |
            ON ExecutionTargetSpecifier . Destination = $ .
        |
            '{' 
                CommandSequence . Argument = $ .
            '}'
        |
            '('
                 [ ArgumentListSyntax . AdditionalArguments = $ . ]
            ')'
        }
    ")]
    public class ExecuteCommand: LanguageCommand , ICommandWithResult
    {
        public object Argument;
        public ArgumentListSyntax AdditionalArguments;
        public object Destination;
    }
}
