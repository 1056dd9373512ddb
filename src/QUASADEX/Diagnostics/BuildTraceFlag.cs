/*
 * Declares an empty base class with three empty direct subclasses.
 */
namespace QUASADEX.Diagnostics
{
	public class BuildTraceFlag
	{ }

	public class BuildToolTraceFlag : BuildTraceFlag
	{ }

	public class BuildToolVerboseTraceFlag : BuildTraceFlag
	{ }

	public class BuildTransformTraceFlag : BuildTraceFlag
	{ }
}
