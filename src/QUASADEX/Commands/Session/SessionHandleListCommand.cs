/*
 * Sealed command that returns a result and lists session handles, with an untyped Filter.
 */
using Common;

namespace QUASADEX.Commands.Session
{
    [SyntaxSpecification]
    public sealed class SessionHandleListCommand : SessionCommand, ICommandWithResult
    {
        public object Filter;
    }
}
