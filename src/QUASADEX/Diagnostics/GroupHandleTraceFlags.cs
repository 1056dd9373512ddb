/*
 * Declares a base marker class and three empty subclasses. A type test on GroupHandleTraceFlag
 * matches all four, while each subclass matches only itself.
 */
namespace QUASADEX.Diagnostics
{
	public class GroupHandleTraceFlag
	{
		public GroupHandleTraceFlag()
		{
		}
	}

	public class GroupHandleVerboseTraceFlag : GroupHandleTraceFlag
	{
		public GroupHandleVerboseTraceFlag()
		{
		}
	}

	public class GroupHandleStateTraceFlag : GroupHandleTraceFlag
	{
		public GroupHandleStateTraceFlag()
		{
		}
	}

	public class GroupHandleEventsTraceFlag : GroupHandleTraceFlag
	{
		public GroupHandleEventsTraceFlag()
		{
		}
	}
}
