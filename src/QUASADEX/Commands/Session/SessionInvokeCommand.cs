/*
 * Describes invoking a braced command sequence, optionally ON an execution target. Both clauses
 * are optional and may come in either order.
 */
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Session
{
    [SyntaxSpecification(@"
        {
            ON ExecutionTargetSpecifier . Destination = $ .
        |
            '{' 
                CommandSequence . Command = $ .
            '}'
        }
    ")]
    public class SessionInvokeCommand : SessionCommand, ICommandWithResult
    {
        public object Destination;

        public object Command;
    }
}
