/*
 * Trace flag types for synchronizer diagnostics, both deriving from one root type.
 */
namespace DORLERIA.Diagnostics
{
    public class SynchronizerTraceFlag { }

    public class SynchronizerStateTraceFlag : SynchronizerTraceFlag { }

    public class SynchronizerEventsTraceFlag : SynchronizerTraceFlag { }
}
