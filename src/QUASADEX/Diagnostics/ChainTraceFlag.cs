/*
 * Declares an empty base class and two empty subclasses of it.
 */
namespace QUASADEX.Diagnostics
{
	public class ChainTraceFlag
	{ }

	public class ChainEventsTraceFlag : ChainTraceFlag
	{ }

	public class ChainReadTraceFlag : ChainTraceFlag
	{ }
}
