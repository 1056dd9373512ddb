/*
 * Declares MediaProviderTraceFlag under MediaTraceFlag with three empty subclasses. None of the
 * classes has fields, and a type test on MediaTraceFlag matches all of them.
 */
namespace QUASADEX.Diagnostics
{
	public class MediaProviderTraceFlag : MediaTraceFlag
	{
		public MediaProviderTraceFlag()
		{
		}
	}

	public class MediaProviderVerboseTraceFlag : MediaProviderTraceFlag
	{
		public MediaProviderVerboseTraceFlag()
		{
		}
	}

	public class MediaProviderStateTraceFlag : MediaProviderTraceFlag
	{
		public MediaProviderStateTraceFlag()
		{
		}
	}

	public class MediaProviderEventsTraceFlag : MediaProviderTraceFlag
	{
		public MediaProviderEventsTraceFlag()
		{
		}
	}
}
