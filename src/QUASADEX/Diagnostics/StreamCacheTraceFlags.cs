/*
 * Declares StreamCacheTraceFlag and four empty subclasses for verbose, events, state and zero idle
 * time. A type test on the base matches all five.
 */
namespace QUASADEX.Diagnostics
{
	public class StreamCacheTraceFlag
	{
		public StreamCacheTraceFlag()
		{
		}
	}

	public class StreamCacheVerboseTraceFlag : StreamCacheTraceFlag
	{
		public StreamCacheVerboseTraceFlag()
		{
		}
	}

	public class StreamCacheEventsTraceFlag : StreamCacheTraceFlag
	{
		public StreamCacheEventsTraceFlag()
		{
		}
	}

	public class StreamCacheStateTraceFlag : StreamCacheTraceFlag
	{
		public StreamCacheStateTraceFlag()
		{
		}
	}

	public class StreamCacheZeroIdleTimeTraceFlag : StreamCacheTraceFlag
	{
		public StreamCacheZeroIdleTimeTraceFlag()
		{
		}
	}
}
