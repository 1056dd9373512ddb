/*
 * Holds a session identifier template taken from exactly one of three sources: a label, a command
 * result after FROM, or an anchor after FROM.
 */
using Common;

namespace QUASADEX.Commands.Session
{
    [SyntaxSpecification(@"
        (
            LabelSyntax . Argument = $ .
        |
            FROM
            (
                ICommandWithResult . Argument = $ .
            |
                Anchor . Argument = $ .
            )
        )
    ")]
    public class SessionIdentifierTemplate
    {
        public object Argument;
    }
}
