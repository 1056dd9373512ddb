/*
 * Declares two unrelated root marker classes, IdentityTraceFlag and IdentityWarningTraceFlag, plus
 * eight empty subclasses of the first.
 */
namespace QUASADEX.Diagnostics
{
	/// <summary>
	/// PrincipalHandleTraceFlag and its subclasses also derive from this class, so a type test for
	/// it reaches beyond the eight subclasses declared here.
	/// </summary>
	public class IdentityTraceFlag
	{
		public IdentityTraceFlag()
		{
		}
	}

	/// <summary>
	/// This class has no subclass in this file. DomainHandleWarningTraceFlag,
	/// PrincipalVerboseTraceFlag and PrincipalWarningsTraceFlag derive from it, so a type test for
	/// it matches those three as well.
	/// </summary>
	public class IdentityWarningTraceFlag
	{
		public IdentityWarningTraceFlag()
		{
		}
	}

	public class IdentityResolveTraceFlag : IdentityTraceFlag
	{
		public IdentityResolveTraceFlag()
		{
		}
	}

	public class IdentityCertificateSearchTraceFlag : IdentityTraceFlag
	{
		public IdentityCertificateSearchTraceFlag()
		{
		}
	}

	public class IdentityIdentifierTraceFlag : IdentityTraceFlag
	{
		public IdentityIdentifierTraceFlag()
		{
		}
	}

	public class IdentityManagerTraceFlag : IdentityTraceFlag
	{
		public IdentityManagerTraceFlag()
		{
		}
	}

	public class IdentityPrivateKeyTraceFlag : IdentityTraceFlag
	{
		public IdentityPrivateKeyTraceFlag()
		{
		}
	}

	public class IdentityPublishTraceFlag : IdentityTraceFlag
	{
		public IdentityPublishTraceFlag()
		{
		}
	}

	public class IdentityPairingTraceFlag : IdentityTraceFlag
	{
		public IdentityPairingTraceFlag()
		{
		}
	}

	public class IdentityCommitmentTraceFlag : IdentityTraceFlag
	{
		public IdentityCommitmentTraceFlag()
		{
		}
	}
}
