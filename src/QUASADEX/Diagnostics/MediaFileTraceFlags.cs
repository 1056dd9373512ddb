/*
 * Declares MediaFileTraceFlag under MediaTraceFlag with three empty subclasses, so a type test on
 * MediaTraceFlag also matches all four classes here.
 */
namespace QUASADEX.Diagnostics
{
	public class MediaFileTraceFlag : MediaTraceFlag
	{
		public MediaFileTraceFlag()
		{
		}
	}

	public class MediaFileStateTraceFlag : MediaFileTraceFlag
	{
		public MediaFileStateTraceFlag()
		{
		}
	}

	public class MediaFileEventsTraceFlag : MediaFileTraceFlag
	{
		public MediaFileEventsTraceFlag()
		{ }
	}

	public class MediaFileVerboseTraceFlag : MediaFileTraceFlag
	{
		public MediaFileVerboseTraceFlag()
		{
		}
	}
}
