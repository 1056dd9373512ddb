/*
 * Declares one empty marker class that does not derive from MediaTraceFlag.
 */
namespace QUASADEX.Diagnostics
{
	public class MediaStorageValidatorTraceFlag
	{
		public MediaStorageValidatorTraceFlag()
		{
		}
	}
}
