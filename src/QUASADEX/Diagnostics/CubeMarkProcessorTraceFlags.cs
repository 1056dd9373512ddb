/*
 * Declares five unrelated marker classes, each deriving directly from object, with an empty
 * constructor and no fields. None shares a base with another, so a type test for one never matches
 * the others.
 */
namespace QUASADEX.Diagnostics
{
	public class CubeMarkProcessorEventsTraceFlag
	{
		public CubeMarkProcessorEventsTraceFlag()
		{
		}
	}

	public class CubeMarkProcessorStateTraceFlag
	{
		public CubeMarkProcessorStateTraceFlag()
		{
		}
	}

	public class CubeMarkProcessorDispatchTraceFlag
	{
		public CubeMarkProcessorDispatchTraceFlag()
		{
		}
	}

	public class CubeMarkProcessorQuoteTraceFlag
	{
		public CubeMarkProcessorQuoteTraceFlag()
		{
		}
	}

	public class CubeMarkProcessorVerboseTraceFlag
	{
		public CubeMarkProcessorVerboseTraceFlag()
		{
		}
	}
}
