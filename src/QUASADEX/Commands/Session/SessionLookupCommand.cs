/*
 * Looks up a session target from one parsed SessionIdentifierSearchArgument, which is stored whole
 * in Argument.
 */
using QUASADEX;
using QUASADEX.Interfaces;
using QUASADEX.Attributes;
using Common;

namespace QUASADEX.Commands.Session
{
    [SyntaxSpecification(@"
        SessionIdentifierSearchArgument . Argument = $ .
    ")]
    public class SessionLookupCommand : SessionCommand, ICommandWithTargetResult
    {
        public SessionIdentifierSearchArgument Argument;
    }
}
