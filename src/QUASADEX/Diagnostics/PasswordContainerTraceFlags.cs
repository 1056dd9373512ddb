/*
 * Declares two independent marker classes, each with only an empty constructor.
 */
namespace QUASADEX.Diagnostics
{
	public class PasswordContainerVerboseTraceFlag
	{
		public PasswordContainerVerboseTraceFlag()
		{
		}
	}

	public class PasswordContainerReportTraceFlag
	{
		public PasswordContainerReportTraceFlag()
		{
		}
	}
}
