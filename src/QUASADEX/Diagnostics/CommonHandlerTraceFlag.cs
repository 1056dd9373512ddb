/*
 * Declares a single empty class with no members or base type.
 */
namespace QUASADEX.Diagnostics
{
	public class CommonHandlerTraceFlag
	{ }
}
