/*
 * Holds a condition, a then branch and an optional else branch. Each branch is either a braced
 * CommandSequence or a single ICommandBase, so consumers must accept both. ElseStatement stays
 * null when no ELSE is written.
 */
using QUASADEX.Attributes; 
using QUASADEX.Language.Commands;
using QUASADEX.Language.Syntax;

using Common;

namespace QUASADEX.Commands.Language
{
    [SyntaxSpecification
    (@"
        ExpressionSyntax . Condition = $ .
        
        (
            '{' 
                 CommandSequence . ThenStatement = $ .
            '}'
        |
            ICommandBase . ThenStatement = $ .
        )
        [
            ELSE
            (
                '{' 
                     CommandSequence . ElseStatement = $ .
                '}'
            |
                ICommandBase . ElseStatement = $ .
            )
        ]
    ")]
    public class IfCommand :LanguageCommand
    {
        public object Condition;
        public object ThenStatement;
        public object ElseStatement;
    }
}
