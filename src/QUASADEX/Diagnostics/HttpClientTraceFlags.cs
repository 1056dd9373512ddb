/*
 * Declares three independent marker classes with empty constructors and no shared base type.
 */
namespace QUASADEX.Diagnostics
{
	public class HttpClientVerboseTraceFlag
	{
		public HttpClientVerboseTraceFlag()
		{
		}
	}

	public class HttpClientStatusTraceFlag
	{
		public HttpClientStatusTraceFlag()
		{
		}
	}

	public class HttpClientWarningsTraceFlag
	{
		public HttpClientWarningsTraceFlag()
		{
		}
	}
}
