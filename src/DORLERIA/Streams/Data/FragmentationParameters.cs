/*
 * Holds two public limits, a maximum fragment length and a maximum number of segments. They
 * default to 262144 bytes (256 KiB) and 512, and callers may overwrite either one.
 */
using Common;
using DORLERIA.Streams.Data;

namespace DORLERIA.Streams.Data
    {
	/// <summary>
	/// FragmentationParameters
	/// </summary>

	public class FragmentationParameters
		{
		#region Public construction

		public FragmentationParameters() 
			{
			// Defaults
			this.MaximumFragmentLength  = 256*1024;
			this.MaximumNumberOfSegments = 512;
			}

		#endregion
		#region Public attributes

		public int MaximumFragmentLength;
		public int MaximumNumberOfSegments;

		#endregion
		}
	}
