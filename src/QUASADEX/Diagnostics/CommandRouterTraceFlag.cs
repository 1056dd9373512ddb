/*
 * Declares a two-level hierarchy of empty classes under CommandRouterTraceFlag. Eleven subclasses
 * derive directly from the root. Five Session subclasses derive from
 * CommandRouterSessionTraceFlag, so they match both that type and the root. No type adds members.
 */
namespace QUASADEX.Diagnostics
{
	public class CommandRouterTraceFlag
	{ }

	public class CommandRouterIOTraceFlag : CommandRouterTraceFlag
	{ }

	public class CommandRouterVerboseTraceFlag : CommandRouterTraceFlag
	{ }

	public class CommandRouterWarningsTraceFlag : CommandRouterTraceFlag
	{ }

	public class CommandRouterEventsTraceFlag : CommandRouterTraceFlag
	{ }

	public class CommandRouterStateTraceFlag : CommandRouterTraceFlag
	{ }

	public class CommandRouterAdapterTraceFlag : CommandRouterTraceFlag
	{ }

	/// <summary>
	/// Derives from CommandRouterTraceFlag directly, not from CommandRouterAdapterTraceFlag, so a
	/// check for the adapter type does not match it. The same holds for the adapter events class
	/// below.
	/// </summary>
	public class CommandRouterAdapterStateTraceFlag : CommandRouterTraceFlag
	{ }

	public class CommandRouterAdapterEventsTraceFlag : CommandRouterTraceFlag
	{ }

	public class CommandRouterServicePromotionTraceFlag : CommandRouterTraceFlag
	{ }

	public class CommandRouterRoutesTraceFlag : CommandRouterTraceFlag
	{ }

	/// <summary>
	/// Intermediate base for the five session subclasses that follow, and itself a direct subclass
	/// of the root.
	/// </summary>
	public class CommandRouterSessionTraceFlag : CommandRouterTraceFlag
	{ }

	public class CommandRouterSessionWarningsTraceFlag : CommandRouterSessionTraceFlag
	{ }

	public class CommandRouterSessionVerboseTraceFlag : CommandRouterSessionTraceFlag
	{ }

	public class CommandRouterSessionStateTraceFlag : CommandRouterSessionTraceFlag
	{ }

	public class CommandRouterSessionEventsTraceFlag : CommandRouterSessionTraceFlag
	{ }

	public class CommandRouterSessionIOTraceFlag : CommandRouterSessionTraceFlag
	{ }
}
