/*
 * Holds the message label of a throw; the HARD keyword stores long 1 in Hard, which otherwise
 * stays null.
 */
using QUASADEX.Attributes; 
using QUASADEX.Language.Commands;

using Common;

namespace QUASADEX.Commands.Language
{
    [SyntaxSpecification(@"
        [
            HARD . Hard = MakeLong(1) .
        ]
        LabelSyntax . Message = $ .
    ")]
    public class ThrowCommand : LanguageCommand
    {
        public object Message;
        public object Hard;
    }
}
