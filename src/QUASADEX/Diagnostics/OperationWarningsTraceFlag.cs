/*
 * Declares one empty marker class that derives from OperationTraceFlag.
 */
namespace QUASADEX.Diagnostics
{
	public class OperationWarningsTraceFlag : OperationTraceFlag
	{
		public OperationWarningsTraceFlag()
		{
		}
	}
}
