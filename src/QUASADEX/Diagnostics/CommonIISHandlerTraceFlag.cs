/*
 * Declares one empty standalone class with no members or base.
 */
namespace QUASADEX.Diagnostics
{
	public class CommonIISHandlerTraceFlag
	{ }
}
