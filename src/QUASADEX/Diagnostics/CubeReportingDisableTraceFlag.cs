/*
 * Declares one marker class whose only member is an empty constructor.
 */
namespace QUASADEX.Diagnostics
{
	public class CubeReportingDisableTraceFlag
	{
		public CubeReportingDisableTraceFlag()
		{
		}
	}
}
