/*
 * Declares a base marker class with three empty subclasses for verbose, events and state. A type
 * test on the base matches all four.
 */
namespace QUASADEX.Diagnostics
{
	public class ManifestCacheTraceFlag
	{
		public ManifestCacheTraceFlag()
		{
		}
	}

	public class ManifestCacheVerboseTraceFlag : ManifestCacheTraceFlag
	{
		public ManifestCacheVerboseTraceFlag()
		{
		}
	}

	public class ManifestCacheEventsTraceFlag : ManifestCacheTraceFlag
	{
		public ManifestCacheEventsTraceFlag()
		{
		}
	}

	public class ManifestCacheStateTraceFlag : ManifestCacheTraceFlag
	{
		public ManifestCacheStateTraceFlag()
		{
		}
	}
}
