/*
 * Declares six empty classes. None inherits from another here, so each is its own unrelated type.
 */
namespace QUASADEX.Diagnostics
{
	public class AuthenticationTraceFlag
	{ }

	public class AuthenticationManagerVerboseTraceFlag
	{ }

	public class AuthenticationManagerWarningsTraceFlag
	{ }

	public class AuthenticationHandshakeTraceFlag
	{ }

	public class AuthenticationManagerEventsTraceFlag
	{ }

	public class AuthenticationSessionInstallerTraceFlag
	{ }
}
