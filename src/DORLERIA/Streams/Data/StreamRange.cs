/*
 * An offset-and-length pair with no checks. The read task fills one to hand a segment's range to
 * the protector.
 */
using Common;

namespace DORLERIA.Streams.Data
    {
	/// <summary>
	/// StreamRange
	/// </summary>

	public class StreamRange 
		{
		#region Public construction

		public StreamRange() 
			{
			}

		#endregion
        #region Public attributes

        public long Offset;
		public long Length;

		#endregion
		}
	}
