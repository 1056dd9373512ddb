/*
 * Declares one marker class with no state and an empty constructor.
 */
namespace QUASADEX.Diagnostics
{
	public class CubeReportingVerboseTraceFlag
	{
		public CubeReportingVerboseTraceFlag()
		{
		}
	}
}
