/*
 * Declares one marker class with no fields and a do-nothing constructor.
 */
namespace QUASADEX.Diagnostics
{
	public class StorageHandleReferencesTraceFlag
	{
		public StorageHandleReferencesTraceFlag()
		{
		}
	}
}
