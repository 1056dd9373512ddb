/*
 * Empty marker classes used as trace switch keys. Code passes typeof of one to
 * ClassTrace.IsTraceEnabled, as MISourceBase does for IO and MIStatefulObject does for verbose
 * output. MIProxyWarningsTraceFlag derives from MIWarningsTraceFlag.
 */
namespace MIF.Diagnostics
{
	public abstract class MITraceFlag
	{
	}

	public class MIWarningsTraceFlag : MITraceFlag
	{
	}

	public class MIComponentIOTraceFlag : MITraceFlag
	{
	}

	public class MIComponentVerboseTraceFlag : MITraceFlag
	{
	}

	public class MIProxyStateTraceFlag : MITraceFlag
	{
	}

	public class MIProxyEventsTraceFlag : MITraceFlag
	{
	}

	public class MIProxyWarningsTraceFlag : MIWarningsTraceFlag
	{
	}

	public class MINamedPipeProviderEventsTraceFlag : MITraceFlag
	{
	}

	public class MINamedPipeProviderVerboseTraceFlag : MITraceFlag
	{
	}

	public class MIDwsWebIOTraceFlag : MITraceFlag
	{
	}
}
