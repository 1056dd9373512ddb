/*
 * Declares one empty class with no members and no explicit base.
 */
namespace QUASADEX.Diagnostics
{
	public class CommandRoutingTableTraceFlag
	{ }
}
