/*
 * Declares three empty marker classes, each of which derives directly from MediaTraceFlag.
 */
namespace QUASADEX.Diagnostics
{
	public class MediaEntryTraceFlag : MediaTraceFlag
	{
		public MediaEntryTraceFlag()
		{
		}
	}

	/// <summary>
	/// This class derives from MediaTraceFlag rather than MediaEntryTraceFlag, as does the events
	/// flag below it.
	/// </summary>
	public class MediaEntryStateTraceFlag : MediaTraceFlag
	{
		public MediaEntryStateTraceFlag()
		{
		}
	}

	public class MediaEntryEventsTraceFlag : MediaTraceFlag
	{
		public MediaEntryEventsTraceFlag()
		{
		}
	}
}
