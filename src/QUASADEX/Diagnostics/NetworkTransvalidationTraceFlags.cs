/*
 * Declares two marker classes that share no base other than object.
 */
namespace QUASADEX.Diagnostics
{
	public class NetworkTransvalidationTraceFlag
	{
		public NetworkTransvalidationTraceFlag()
		{
		}
	}

	public class NetworkTransvalidationDisableTraceFlag
	{
		public NetworkTransvalidationDisableTraceFlag()
		{
		}
	}
}
