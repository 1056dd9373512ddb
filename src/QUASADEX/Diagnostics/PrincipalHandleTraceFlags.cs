/*
 * Declares PrincipalHandleTraceFlag under IdentityTraceFlag, with eight subclasses beneath it. It
 * also declares two more classes that derive from IdentityWarningTraceFlag instead. All of these
 * classes are empty, and the explicit base() calls do exactly what C# would do without them. A
 * type test on IdentityTraceFlag matches PrincipalHandleTraceFlag and its eight subclasses, but
 * not the two warning-based classes.
 */
namespace QUASADEX.Diagnostics
{
	public class PrincipalHandleTraceFlag : IdentityTraceFlag
	{
		public PrincipalHandleTraceFlag()
			: base()
		{
		}
	}

	public class PrincipalHandleStateTraceFlag : PrincipalHandleTraceFlag
	{
		public PrincipalHandleStateTraceFlag()
			: base()
		{
		}
	}

	public class PrincipalHandleEventsTraceFlag : PrincipalHandleTraceFlag
	{
		public PrincipalHandleEventsTraceFlag()
			: base()
		{
		}
	}

	public class PrincipalInformationTraceFlag : PrincipalHandleTraceFlag
	{
		public PrincipalInformationTraceFlag()
			: base()
		{
		}
	}

	/// <summary>
	/// This class derives from IdentityWarningTraceFlag rather than PrincipalHandleTraceFlag, so
	/// type tests on PrincipalHandleTraceFlag or IdentityTraceFlag do not match it.
	/// </summary>
	public class PrincipalVerboseTraceFlag : IdentityWarningTraceFlag
	{
		public PrincipalVerboseTraceFlag()
			: base()
		{
		}
	}

	public class PrincipalWarningsTraceFlag : IdentityWarningTraceFlag
	{
		public PrincipalWarningsTraceFlag()
			: base()
		{
		}
	}

	public class PrincipalDomainTraceFlag : PrincipalHandleTraceFlag
	{
		public PrincipalDomainTraceFlag()
			: base()
		{
		}
	}

	public class PrincipalValidationTraceFlag : PrincipalHandleTraceFlag
	{
		public PrincipalValidationTraceFlag()
			: base()
		{
		}
	}

	public class PrincipalDisplayNameTraceFlag : PrincipalHandleTraceFlag
	{
		public PrincipalDisplayNameTraceFlag()
			: base()
		{
		}
	}

	public class PrincipalHandleFreshnessStateTraceFlag : PrincipalHandleTraceFlag
	{
		public PrincipalHandleFreshnessStateTraceFlag()
			: base()
		{
		}
	}

	/// <summary>
	/// This constructor omits the explicit base() call that the others use. The base constructor
	/// still runs implicitly, so the behaviour is the same.
	/// </summary>
	public class PrincipalHandleReferencesTraceFlag : PrincipalHandleTraceFlag
	{
		public PrincipalHandleReferencesTraceFlag()
		{
		}
	}
}
