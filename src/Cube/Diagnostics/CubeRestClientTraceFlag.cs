using Cube.Diagnostics;

namespace Cube.Diagnostics
{   
	/// <summary>
	/// Root of the REST client flags.
	/// </summary>
	public class CubeRestClientTraceFlag { }
	/// <summary>
	/// Traces on a low level, e.g. IO of a Rest Call.
	/// </summary>
	public class CubeRestClientIOTraceFlag : CubeRestClientTraceFlag { }

	public class CubeRestClientUserEventsTraceFlag : CubeRestClientTraceFlag { }

	/// <summary>
	/// Traces on a high-level reactive notification events.
	/// </summary>
	public class CubeRestClientNotifyTraceFlag : CubeRestClientTraceFlag { }

	public class CubeRestClientNotifyVerboseTraceFlag : CubeRestClientTraceFlag { }

	/// <summary>
	/// The events and state flags derive from the notify flag, so they nest under it.
	/// </summary>
	public class CubeRestClientNotifyEventsTraceFlag : CubeRestClientNotifyTraceFlag { }

	public class CubeRestClientNotifyStateTraceFlag : CubeRestClientNotifyTraceFlag { }

	public class CubeRestClientEventsTraceFlag : CubeRestClientTraceFlag { }

	/// <summary>
	/// Named with the RESTClient prefix but still in the CubeRestClient group.
	/// </summary>
	public class RESTClientVerboseTraceFlag : CubeRestClientTraceFlag { }	
	
}
