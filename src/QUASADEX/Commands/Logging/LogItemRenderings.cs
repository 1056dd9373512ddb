/*
 * Declares three log item rendering choices as empty subclasses of an abstract base, so the chosen
 * type itself is the setting.
 */
using Common;

namespace QUASADEX.Commands.Logging
{
    public abstract class LogItemRendering { }

    [SyntaxSpecification]
    public class LogItemDefaultRendering: LogItemRendering { }

    [SyntaxSpecification]
    public class LogItemCompactRendering: LogItemRendering { }

    [SyntaxSpecification]
    public class LogItemExtendedRendering: LogItemRendering { }
}
