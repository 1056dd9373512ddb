/*
 * Declares seven empty classes named as Cube provider trace flags; none has members, and none
 * derives from another.
 */
namespace Cube.Diagnostics
{
    public class CubeProviderInvocationTraceFlag { }

    public class CubeProviderNetworkIOTraceFlag { }

    public class CubeProviderNetworkBulkIOTraceFlag { }

    public class CubeProviderNetworkClientIOTraceFlag { }

    public class CubeProviderNetworkMethodTraceFlag { }

    public class CubeProviderNetworkSummaryTraceFlag { }
	
	public class CubeProviderNetworkCallsTraceFlag {	}
}
