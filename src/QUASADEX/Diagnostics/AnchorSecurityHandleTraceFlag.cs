/*
 * Declares three empty classes, each deriving directly from SecurityHandleTraceFlag rather than
 * from one another.
 */
namespace QUASADEX.Diagnostics
{
	public class AnchorSecurityHandleTraceFlag : SecurityHandleTraceFlag
	{ }

	public class AnchorSecurityHandleVerboseTraceFlag : SecurityHandleTraceFlag
	{ }

	public class AnchorSecurityHandleEventsTraceFlag : SecurityHandleTraceFlag
	{ }
}
