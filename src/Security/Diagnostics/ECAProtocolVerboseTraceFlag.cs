using Security.Diagnostics;

namespace Security.Diagnostics
{
    /// <summary>
    ///  Encapsulates a trace flag toggles on and off specialized trace information for the ECA protocol.
    /// </summary>

    public class ECAProtocolVerboseTraceFlag : ECAProtocolTraceFlag
    {
	/// <summary>
	/// Adds no behaviour of its own; it exists so verbose protocol tracing can be switched apart
	/// from the base ECA trace flag.
	/// </summary>
	public ECAProtocolVerboseTraceFlag ()
	{
	}
    }
}
