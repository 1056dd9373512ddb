/*
 * Serves a read from a static segment by opening its stream, seeking to ContentOffset and reading
 * into the caller's buffer, completing synchronously with the count read or the caught exception.
 */
using DORLERIA.Streams.Segments;
using System;
using System.IO;

namespace DORLERIA.Streams.IO.Read
{
    /// <summary>
    /// Synchronous read buffer operation from a static segment.
    /// </summary>
    class RepositoryReadStaticTask : Abstract.RepositoryReadBufferBaseTask
    {
        #region Properties

        protected StaticSegment Segment { get; }

        #endregion Properties

        #region Construction

        public RepositoryReadStaticTask(StaticSegment mssg, long contentoffset, byte[] buffer, long offset, long length)
            : base(contentoffset, buffer, offset, length)
        {
            Segment = mssg;
        }

        #endregion Construction

        protected override void OnStart()
        {
            Stream stream;
            Exception error = null;

            try
            {
                using (stream = Segment.GetStream())
                {
                    stream.Position = ContentOffset;
                    // A single Read call may return fewer than Length bytes, for example near the
                    // end of the stream; the result reports the actual count.
                    Result.Bytes = stream.Read(Buffer, BufferOffset, Length);
                }
            }
            catch (Exception e) { error = e; }
            SetComplete(error);
        }

    }
}
