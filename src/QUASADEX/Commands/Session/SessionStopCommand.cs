/*
 * Stop command whose one parsed execution target is held in Session.
 */
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;
using Common;

namespace QUASADEX.Commands.Session
{
    [SyntaxSpecification(@"
        ExecutionTargetSpecifier . Session = $ .
    ")]
    public class SessionStopCommand : SessionCommand
    {
        public object Session;
    }
}
