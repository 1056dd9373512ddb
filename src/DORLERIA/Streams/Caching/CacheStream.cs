/*
 * An in-memory stream that takes a process-wide object ID when it is built and prints that ID with
 * its length for logs and traces. Only code inside the assembly can create one, mostly through
 * CacheStreamManager. It is built either empty and growable, or over a slice of a caller's array.
 */
using System.Collections.Concurrent;
using System.IO;
using Common;
using DORLERIA.Streams;
using DORLERIA.Diagnostics;

namespace DORLERIA.Streams.Caching
    {
	/// <summary>
	/// CacheStream 
	/// - Dont confuse anything of a LocalCashe stream types here !!!, e.g. MemoryBlobCache != MemoryBlobCacheStream
	/// </summary>
	public class CacheStream : MemoryStream
		{
        #region Factory access (via CacheStreamManager)

        internal CacheStream() 
            {
            this.ID = ObjectIDFactory.Allocate();
            }

        internal CacheStream
                (
                byte[] buffer,
                long   offset,
                long   length
                ) : 
                base(buffer, (int) offset, (int) length)
            {
            this.ID = ObjectIDFactory.Allocate();
            }

		#endregion
		#region Internal attributes

		protected int ID { get; }

        protected bool Verbose => true;

        #endregion
        #region Public operations

        public override string ToString()
			{
			// Length is printed in hex, padded to five digits, so ID 7 with 300 bytes gives
			// "CacheStream(7, 0012C)". GetType() keeps the name of any subclass.
			return GetType().Name + "(" + ID + ", " + Length.ToString("X5") + ")";
			}
        
        #endregion
		#region Protected operations

        /// <summary>
        /// Calls to Trace are removed at compile time unless the VERBOSE symbol is defined, and
        /// then their arguments are not evaluated either.
        /// </summary>
        [System.Diagnostics.Conditional("VERBOSE")]
        protected void Trace(bool condition, string message)
            {
            if (condition)
                {
                Log.CreateDebug().
                    WithHeader("[{0,-30}] {1}", this, message).Submit();
                }
            }

        protected override void Dispose(bool disposing)
			{
			base.Dispose(disposing);
			}
			
		#endregion		
		}
	}
