/*
 * Declares an empty base class and four empty subclasses, each inheriting directly from
 * ConsoleAdapterTraceFlag, with no members anywhere.
 */
namespace QUASADEX.Diagnostics
{
    public class ConsoleAdapterTraceFlag
    { }

    public class ConsoleAdapterEventsTraceFlag : ConsoleAdapterTraceFlag
    { }

    public class ConsoleAdapterStateTraceFlag : ConsoleAdapterTraceFlag
    { }

    public class ConsoleAdapterNotificationsTraceFlag : ConsoleAdapterTraceFlag
    { }

    public class ConsoleAdapterProgressTraceFlag : ConsoleAdapterTraceFlag
    { }
}
