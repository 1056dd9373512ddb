/*
 * Describes a loop with optional WHILE conditions before and after a braced body. Any part that is
 * not written stays null, including Action for an empty body.
 */
using QUASADEX.Language.Commands;
using QUASADEX.Attributes; 
using QUASADEX.Interfaces;

using Common;

namespace QUASADEX.Commands.Language
{
    [SyntaxSpecification(@"
        [
            WHILE ExpressionSyntax . PreCondition = $ .
        ]
        '{' [ CommandSequence . Action = $ . ] '}'
        [
            WHILE ExpressionSyntax . PostCondition = $ .
        ]
    ")]
    public class LoopCommand: LanguageCommand, ICommandWithResult
    {
        public object PreCondition;
        public object Action;
        public object PostCondition;
    }
}
