/*
 * Declares a base marker class and four empty subclasses for state, events, verbose and storage.
 * None has fields, and a type test on the base matches all five.
 */
namespace QUASADEX.Diagnostics
{
	public class PlatformManagerTraceFlag
	{
		public PlatformManagerTraceFlag()
		{
		}
	}

	public class PlatformManagerStateTraceFlag : PlatformManagerTraceFlag
	{
		public PlatformManagerStateTraceFlag()
		{
		}
	}

	public class PlatformManagerEventsTraceFlag : PlatformManagerTraceFlag
	{
		public PlatformManagerEventsTraceFlag()
		{
		}
	}

	public class PlatformManagerVerboseTraceFlag : PlatformManagerTraceFlag
	{
		public PlatformManagerVerboseTraceFlag()
		{
		}
	}

	public class PlatformManagerStorageTraceFlag : PlatformManagerTraceFlag
	{
		public PlatformManagerStorageTraceFlag()
		{
		}
	}
}
