/*
 * Configures an HTTP handler factory for logs. Its optional Destination is a translated
 * identifier, a log source, or, after ON, a log-handle or database command result; it stays null
 * when omitted.
 */
using Common;

using QUASADEX.Attributes; using QUASADEX.Commands.Server;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Logging
{
    [SyntaxSpecification(@"
        [
            identifier-with-suffix . Destination = Translate($) .
        |
            LogSourceSpecifier . Destination = $ .
        |
            ON 
            (
                ICommandWithLogHandleResult . Destination = $ .
            |
                ICommandWithDatabaseResult . Destination = $ .
            )
        ]
    ")]
    public class SimpleLogHandlerFactory : HttpHandlerFactory
    {
        public object Destination;
    }
}
