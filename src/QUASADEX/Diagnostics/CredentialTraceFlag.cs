/*
 * Declares a three-level chain, CredentialTraceFlag, CredentialOperationTraceFlag and
 * CredentialOpenOperationTraceFlag, plus two unrelated standalone classes.
 */
namespace QUASADEX.Diagnostics
{
	public class CredentialTraceFlag
	{ }

	public class CredentialOperationTraceFlag : CredentialTraceFlag
	{ }

	public class CredentialOpenOperationTraceFlag : CredentialOperationTraceFlag
	{ }

	public class CredentialCollectionVerboseTraceFlag
	{ }

	public class CredentialAcquireTraceFlag
	{ }
}
