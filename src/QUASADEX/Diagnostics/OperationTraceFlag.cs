/*
 * Declares the base marker class that the verbose and warnings operation flags extend.
 */
namespace QUASADEX.Diagnostics
{
	public class OperationTraceFlag
	{
		public OperationTraceFlag()
		{
		}
	}
}
