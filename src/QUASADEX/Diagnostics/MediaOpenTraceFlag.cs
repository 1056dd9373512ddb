/*
 * Declares one empty marker class that derives directly from MediaTraceFlag.
 */
namespace QUASADEX.Diagnostics
{
	public class MediaOpenTraceFlag : MediaTraceFlag
	{
		public MediaOpenTraceFlag()
		{
		}
	}
}
