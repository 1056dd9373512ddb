/*
 * Serves a read by copying bytes directly out of an in-memory buffer segment into the caller's
 * buffer, completing synchronously inside OnStart with the copied count or the caught exception.
 */
using DORLERIA.Streams.Segments;
using System;
namespace DORLERIA.Streams.IO.Read
{
    /// <summary>
    /// Synchronous read buffer operation from a buffer segment.
    /// </summary>
    class RepositoryReadBufferTask : Abstract.RepositoryReadBufferBaseTask
    {
        #region Properties

        protected BufferSegment Segment { get; }

        #endregion Properties

        #region Construction

        public RepositoryReadBufferTask(BufferSegment bseg, long contentoffset, byte[] buffer, long bufferoffset, long count)
            : base(contentoffset, buffer, bufferoffset, count) { Segment = bseg; }

        #endregion Construction

        protected override void OnStart()
        {
            Exception error = null;
            try
            {
                // Copies Length bytes starting at ContentOffset in the segment buffer; an
                // out-of-range offset or length throws, and SetComplete reports it instead of
                // letting it escape.
                Array.Copy(Segment.Buffer, ContentOffset, Buffer, BufferOffset, Length);
                Result.Bytes = Length;
            }
            catch (Exception e) { error = e; }
            SetComplete(error);
        }
    }
}
