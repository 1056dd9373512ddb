/*
 * Declares two empty subclasses of CubeClusterNodeTraceFlag, each with only a do-nothing
 * constructor.
 */
namespace QUASADEX.Diagnostics
{
	public class CubeClusterNodeParametersTraceFlag : CubeClusterNodeTraceFlag
	{
		public CubeClusterNodeParametersTraceFlag()
		{
		}
	}

	public class CubeClusterNodeEventsToReportTraceFlag : CubeClusterNodeTraceFlag
	{
		public CubeClusterNodeEventsToReportTraceFlag()
		{
		}
	}
}
