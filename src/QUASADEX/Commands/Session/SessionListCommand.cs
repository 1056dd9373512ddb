/*
 * Command that returns a result and lists sessions, with a string Source field.
 */
using Common;

namespace QUASADEX.Commands.Session
{
    [SyntaxSpecification]
    public class SessionListCommand : SessionCommand, ICommandWithResult
    {
        public string Source;
    }
}
