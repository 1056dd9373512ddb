/*
 * A process-wide singleton that creates CacheStream instances. It checks slice bounds before
 * wrapping a caller's array and traces each allocation when Verbose is set, which it is not by
 * default. Bad bounds fail through Check as an ApplicationException.
 */
using System;
using System.Collections.Concurrent;
using Common;
using DORLERIA.Streams;
using DORLERIA.Diagnostics;

namespace DORLERIA.Streams.Caching
    {
	/// <summary>
	/// CacheStreamManager
	/// </summary>
	
	public class CacheStreamManager
		{
        #region Public construction (singleton)

        private CacheStreamManager() {}

        public static CacheStreamManager Instance => _instance.Value;

		#endregion
        #region Protected attributes
		
		protected bool Verbose = false;

        #endregion
        #region Public operations

        public override string ToString() => GetType().Name;

        #endregion
		#region Protected operations

        protected void Trace(bool condition, string message, params object[] data)
			{
			if(condition)
				{
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
				}
			}

        protected void Check(bool condition, string message = null)
			{
			if (!condition)
				{
				throw new ApplicationException(message ?? "M4303-02: cache stream manager check error.");
				}
			}

        #endregion
        #region Life cycle operations

        /// <summary>
        /// Lazy builds the single instance the first time Instance is read, and the private
        /// constructor keeps other code from making more.
        /// </summary>
        private static readonly Lazy<CacheStreamManager> _instance = new (() => new CacheStreamManager());

        public CacheStream Allocate()
            {
            CacheStream cs = new CacheStream();
            Trace(Verbose, "M4257-03: cache +++ [" + cs + "]");
            return cs;
            }

        public CacheStream Allocate(byte[] buffer)
            {
            // A null buffer fails here on buffer.Length, before the range checks run.
            return Allocate(buffer, 0, buffer.Length);
            }

        public CacheStream Allocate(byte[] buffer, long offset, long length)
            {
            Check(0<=offset && 0 <= length);
            // The end bound is inclusive: for a 10-byte buffer, offset 4 with length 6 passes
            // (4+6=10), while length 7 fails.
            Check(offset + length <= buffer.Length);

            CacheStream cs = new CacheStream(buffer, offset, length);
            Trace(Verbose, "M4263-44: cache +++ [" + cs + "] " + length + " bytes");
            return cs;
            }

        #endregion
        }
    }
