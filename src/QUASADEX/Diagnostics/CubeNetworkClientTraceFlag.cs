/*
 * Declares an empty base class with three direct subclasses.
 * CubeNetworkClientUnprocessedMessageTraceFlag sits beneath CubeNetworkClientMessageTraceFlag and
 * matches both that type and the base.
 */
namespace QUASADEX.Diagnostics
{
	public class CubeNetworkClientTraceFlag
	{ }

	public class CubeNetworkClientEventsTraceFlag : CubeNetworkClientTraceFlag
	{ }

	public class CubeNetworkClientStateTraceFlag : CubeNetworkClientTraceFlag
	{ }

	public class CubeNetworkClientMessageTraceFlag : CubeNetworkClientTraceFlag
	{ }

    public class CubeNetworkClientUnprocessedMessageTraceFlag: CubeNetworkClientMessageTraceFlag
    { }
}
