/*
 * Describes opening a log from a translated identifier, a service locator or a database command
 * result, with an optional BARE or XML format stored as a string. The clauses repeat, so a later
 * locator or format overwrites an earlier one.
 */
using Common;

using QUASADEX.Attributes; using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Logging
{
    [SyntaxSpecification
    (@"
        {
            identifier-with-suffix . Locator = Translate($) .
            |
            ServiceLocator . Locator = $ .
            |
            FROM ICommandWithDatabaseResult . Locator = $ .
            |
            FORMAT
            (
                BARE . Format = MakeString($) .
            |
                XML . Format = MakeString($) .
            )
        }
    ")]
    public class LogOpenCommand: LogCommand, ICommandWithLogHandleResult
    {
        public object Locator;
        public object Format;
    }
}
