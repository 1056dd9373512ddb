/*
 * Declares two sealed log source markers, session and supervisor, under an abstract base; the type
 * is the choice.
 */
using Common;

using QUASADEX.Attributes; 

namespace QUASADEX.Commands.Logging
{
    public abstract class LogSourceSpecifier { }

    [SyntaxSpecification]
    public sealed class SessionLogSource: LogSourceSpecifier { }

    [SyntaxSpecification]
    public sealed class SupervisorLogSource: LogSourceSpecifier { }
}
