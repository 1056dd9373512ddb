/*
 * Declares a marker class and one subclass of it, so a type test on the first matches both.
 */
namespace QUASADEX.Diagnostics
{
	public class CubeMarkProcessingDisableTraceFlag
	{
		public CubeMarkProcessingDisableTraceFlag()
		{
		}
	}

	public class CubeMarkMasterRefreshDisabledTraceFlag : CubeMarkProcessingDisableTraceFlag
	{
		public CubeMarkMasterRefreshDisabledTraceFlag()
		{
		}
	}
}
