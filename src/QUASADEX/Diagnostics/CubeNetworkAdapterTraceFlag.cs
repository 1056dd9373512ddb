/*
 * Declares an empty base class and three empty subclasses that derive directly from it.
 */
namespace QUASADEX.Diagnostics
{
	public class CubeNetworkAdapterTraceFlag
	{ }

	public class CubeNetworkAdapterVerboseTraceFlag : CubeNetworkAdapterTraceFlag
	{ }

	public class CubeNetworkAdapterChannelTraceFlag : CubeNetworkAdapterTraceFlag
	{ }

	public class CubeNetworkAdapterEventsTraceFlag : CubeNetworkAdapterTraceFlag
	{ }
}
