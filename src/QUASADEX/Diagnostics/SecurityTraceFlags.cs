/*
 * Declares three independent marker classes, each empty and sharing no base besides object.
 */
namespace QUASADEX.Diagnostics
{
	public class SecurityVerboseTraceFlag
	{
		public SecurityVerboseTraceFlag()
		{
		}
	}

	public class SecurityPrincipalResolutionTraceFlag
	{
		public SecurityPrincipalResolutionTraceFlag()
		{
		}
	}

	public class SecurityHandleTraceFlag
	{
		public SecurityHandleTraceFlag()
		{
		}
	}
}
