/*
 * Declares the root marker class from which the media entry, file, open and provider flags derive.
 */
namespace QUASADEX.Diagnostics
{
	public class MediaTraceFlag
	{
		public MediaTraceFlag()
		{
		}
	}
}
