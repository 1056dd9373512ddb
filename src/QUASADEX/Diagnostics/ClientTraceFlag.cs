/*
 * Declares an empty base class and eight empty subclasses, each deriving directly from
 * ClientTraceFlag. None of them adds members.
 */
namespace QUASADEX.Diagnostics
{
	/// <summary>
	/// Root type of this hierarchy, so a type check against it matches all eight subclasses below.
	/// </summary>
	public class ClientTraceFlag
	{ }

	public class ClientVerboseTraceFlag : ClientTraceFlag
	{ }

	public class ClientEventsTraceFlag : ClientTraceFlag
	{ }

	public class ClientIOTraceFlag : ClientTraceFlag
	{ }

	public class ClientStateTraceFlag : ClientTraceFlag
	{ }

    public class ClientRecoveryErrorsTraceFlag : ClientTraceFlag
    { }

	public class ClientWarningsTraceFlag : ClientTraceFlag
	{ }

	public class ClientCredentialsTraceFlag : ClientTraceFlag
	{ }

	public class ClientSetupTraceFlag : ClientTraceFlag
	{ }
}
