using DORLERIA.Repositories;
using DORLERIA.Streams.Caching;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.IO.Contexts;
using DORLERIA.Streams.Segments;
using System;
using System.Threading.Tasks;

namespace DORLERIA.Streams.IO.Read
{
    /// <summary>
    /// A synchronous read task for a referenced locator.
    /// </summary>
    class RepositoryReadLocatorTask : Abstract.RepositoryReadBufferBaseTask
    {
        #region Properties

        protected StreamSegment Segment { get; }
        protected RepositoryReader Parent { get; }

        #endregion Properties

        #region Constructors

        public RepositoryReadLocatorTask(RepositoryReader parent, StreamSegment segment, long contentoffset, byte[] buffer, long offset, long count)
            : base(contentoffset, buffer, offset, count)
        {
            Segment = segment;
            Parent = parent;
        }

        #endregion Constructors

        public override string ToDebugString(int depth = 0)
        {
            return base.ToDebugString(depth) + "[" + Segment + "," + BufferOffset + "," + Length + "]";
        }

        protected override void OnStart()
        {
            // task continues on task thread, so blocks are allowed

            Task.Factory.StartNew(ReadLocatorFromCache).ContinueWith(ReadLocatorCompleted); // Synchronous load of locator
        }

        /// <summary>
        /// Read data from the content segments specified in a resolved locator.
        /// </summary>
        /// <param name="task">A task which performs the initial locator operation</param>
        private void ReadLocatorCompleted(Task<IStreamLocator> task)
        {
            Exception error;
            IStreamLocator locator;
            IoContext ioc = null;

            try
            {

                if ((error = task.Exception) == null)
                {
                    locator = task.Result;
                    // The read offset combines the segment's own content offset with the requested
                    // offset inside it.
                    var offset = Segment.ContentOffset + ContentOffset;
                    ioc = new RepositoryReadContext("ReadLocatorCompleted", CIO);
                    Parent.ReadAsync(locator.Segments, offset, Buffer, BufferOffset, Length).ContinueWith(ReadDataCompleted);
                    // Completion is left to ReadDataCompleted, so SetComplete must not run here on
                    // success.
                    return; // short-circuit
                }

            }
            catch (Exception e) { error = e; }
            finally { ioc?.Dispose(); }
            SetComplete(error);
        }

        /// <summary>
        /// Validate returned content after locator resolution.
        /// </summary>
        /// <param name="task">A task which performs the subsequent data operation</param>
        private void ReadDataCompleted(Task<RepositoryReadResult> task)
        {
            Result.Bytes = task.Exception == null ? task.Result.Bytes : 0;
            SetComplete(task.Exception);
        }

        #region Repository Read

        /// <summary>
        /// Reads and caches a serialized locator.
        /// </summary>
        /// <returns>A locator for the segment</returns>
        private IStreamLocator ReadLocatorFromCache()
        {
            IStreamLocator locator;
            if (Segment is RepositorySegment rseg)
			{
                // Repository segments cache parsed locators per stream key, so repeated reads of
                // the same blocklet deserialize it once.
                var cle = StreamKeyManager.Attach<LocatorCacheEntry>(rseg.StreamKey, k => new LocatorCacheEntry(k));
				locator = cle.ReadLocator(rseg.ContentOffset, () => ReadLocatorFromContent(Segment));
			}
            else locator = ReadLocatorFromContent(Segment);
            return locator;
        }

        /// <summary>
        /// Reads a locator from content presented as a segment.
        /// </summary>
        /// <param name="segment">Contains the content of the serialized locator</param>
        /// <returns>A locator for the segment</returns>
		private IStreamLocator ReadLocatorFromContent(StreamSegment segment)
        {
            var map = new StreamSegmentMap();
            // The segment is reformatted with SegmentFormat.Zero so its bytes are read as raw
            // serialized locator data.
            map.Write(0, segment.ContentLength, 0, new Segments.ReformatSegment(segment, SegmentFormat.Zero), 0);

            using (var ioc = new RepositoryReadContext("LocatorFromContent", CIO))
            using (var inner = new DORLERIAStream(map, false, null))
            {
                return new LocatorSerializer().Deserialize(inner);
            }
        }

		#endregion Repository Read
        
    }
}
