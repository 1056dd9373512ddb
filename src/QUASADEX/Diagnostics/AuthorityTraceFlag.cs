/*
 * Declares an empty base class and three subclasses of it. AuthorityWarningTraceFlag instead
 * derives from IdentityWarningTraceFlag, outside this hierarchy.
 */
namespace QUASADEX.Diagnostics
{
	public class AuthorityTraceFlag
	{ }

	public class AuthorityStateTraceFlag : AuthorityTraceFlag
	{ }

	public class AuthorityEventsTraceFlag : AuthorityTraceFlag
	{ }

	public class AuthorityVerboseTraceFlag : AuthorityTraceFlag
	{ }

	public class AuthorityWarningTraceFlag : IdentityWarningTraceFlag
	{ }
}
