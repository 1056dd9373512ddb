/*
 * Session wait command that keeps one parsed execution target in Argument.
 */
using Common;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Session
{
    [SyntaxSpecification(@"
        ExecutionTargetSpecifier . Argument = $ .
    ")]
    public class SessionWaitCommand : SessionCommand
    {
        public object Argument;
    }
}
