/*
 * Declares a base marker class and one empty subclass that derives from it.
 */
namespace QUASADEX.Diagnostics
{
	public class DomainResolutionTraceFlag
	{
		public DomainResolutionTraceFlag()
		{
		}
	}

	public class DomainServiceResolutionTraceFlag : DomainResolutionTraceFlag
	{
		public DomainServiceResolutionTraceFlag()
		{
		}
	}
}
