/*
 * Declares an empty base class and nine empty direct subclasses of ConsoleTraceFlag.
 */
namespace QUASADEX.Diagnostics
{
    /// <summary>
    /// Root of this hierarchy; a type check against it matches all nine subclasses.
    /// </summary>
    public class ConsoleTraceFlag
    { }

    public class ConsoleScriptTraceFlag : ConsoleTraceFlag
    { }

    public class ConsoleStateTraceFlag : ConsoleTraceFlag
    { }

	public class ConsoleEventsTraceFlag : ConsoleTraceFlag
	{ }

    public class ConsoleMessagesTraceFlag : ConsoleTraceFlag
    { }

    public class ConsoleNotificationReadTraceFlag : ConsoleTraceFlag
    { }

    /// <summary>
    /// Derives from ConsoleTraceFlag, not from ConsoleAdapterTraceFlag, despite the adapter wording
    /// in its name.
    /// </summary>
    public class ConsoleAdapterNotificationDisableTraceFlag : ConsoleTraceFlag
    { }

    public class ConsoleVerboseTraceFlag : ConsoleTraceFlag
	{ }

    public class ConsoleForwardTraceFlag : ConsoleTraceFlag
	{ }

    public class ConsoleTimingTraceFlag : ConsoleTraceFlag
	{ }
}
