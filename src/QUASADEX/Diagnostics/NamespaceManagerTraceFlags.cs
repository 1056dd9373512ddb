/*
 * Declares NamespaceManagerTraceFlag and five empty direct subclasses for state, events, verbose,
 * invalidation and bindings. A type test on the base matches all six classes. The five subclasses
 * share only that base, so none of them matches another.
 */
namespace QUASADEX.Diagnostics
{
	public class NamespaceManagerTraceFlag
	{
		public NamespaceManagerTraceFlag()
		{
		}
	}

	public class NamespaceManagerStateTraceFlag : NamespaceManagerTraceFlag
	{
		public NamespaceManagerStateTraceFlag()
		{
		}
	}

	public class NamespaceManagerEventsTraceFlag : NamespaceManagerTraceFlag
	{
		public NamespaceManagerEventsTraceFlag()
		{
		}
	}

	public class NamespaceManagerVerboseTraceFlag : NamespaceManagerTraceFlag
	{
		public NamespaceManagerVerboseTraceFlag()
		{
		}
	}

	public class NamespaceManagerInvalidateTraceFlag : NamespaceManagerTraceFlag
	{
		public NamespaceManagerInvalidateTraceFlag()
		{
		}
	}

	public class NamespaceManagerBindingsTraceFlag : NamespaceManagerTraceFlag
	{
		public NamespaceManagerBindingsTraceFlag()
		{
		}
	}
}
