/*
 * Declares an empty base class and four empty subclasses, so a type test against the base matches
 * all four.
 */
namespace Communication.Server.DIGID.Diagnostics
{
    public class PairingHandleTraceFlag
    {
    }

    public class PairingHandleVerboseTraceFlag : PairingHandleTraceFlag
    {
    }

    public class PairingHandleWarningsTraceFlag : PairingHandleTraceFlag
    {
    }

    public class PairingHandleStateTraceFlag : PairingHandleTraceFlag
    {
    }

    public class PairingHandleEventsTraceFlag : PairingHandleTraceFlag
    {
    }
}
