/*
 * Declares DomainHandleTraceFlag and five other empty marker classes, four of which derive from
 * it.
 */
namespace QUASADEX.Diagnostics
{
	public class DomainHandleTraceFlag
	{
		public DomainHandleTraceFlag()
		{
		}
	}

	public class DomainHandleStateTraceFlag : DomainHandleTraceFlag
	{
		public DomainHandleStateTraceFlag()
		{
		}
	}

	public class DomainHandleEventsTraceFlag : DomainHandleTraceFlag
	{
		public DomainHandleEventsTraceFlag()
		{
		}
	}

	public class DomainHandleOperationTraceFlag : DomainHandleTraceFlag
	{
		public DomainHandleOperationTraceFlag()
		{
		}
	}

	/// <summary>
	/// This class derives from IdentityWarningTraceFlag, not DomainHandleTraceFlag, so a type test
	/// on DomainHandleTraceFlag does not match it, but a test on IdentityWarningTraceFlag does.
	/// </summary>
	public class DomainHandleWarningTraceFlag : IdentityWarningTraceFlag
	{
		public DomainHandleWarningTraceFlag()
		{
		}
	}

	public class DomainHandleVerboseTraceFlag : DomainHandleTraceFlag
	{
		public DomainHandleVerboseTraceFlag()
		{
		}
	}
}
