/*
 * Declares an empty base class and four empty subclasses, each inheriting directly from
 * CacheStreamTraceFlag.
 */
namespace QUASADEX.Diagnostics
{
	public class CacheStreamTraceFlag
	{ }

	public class CacheStreamVerboseTraceFlag : CacheStreamTraceFlag
	{ }

	public class CacheStreamWarningsTraceFlag : CacheStreamTraceFlag
	{ }

	public class CacheStreamEventsTraceFlag : CacheStreamTraceFlag
	{ }

	public class CacheStreamStateTraceFlag : CacheStreamTraceFlag
	{ }
}
