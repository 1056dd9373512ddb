/*
 * A read task that needs no source. It starts at content offset 0, and when started it zeroes its
 * slice of the buffer and completes within OnStart.
 */
using System;
using Common;
using DORLERIA.Diagnostics;
using DORLERIA.Streams.Segments;
using DORLERIA.Streams.Abstract;
using DORLERIA.Exceptions;

namespace DORLERIA.Streams.IO.Read
    {
    internal class RepositoryReadZeroTask : RepositoryReadBufferBaseTask
        { 
        #region Construction

        public RepositoryReadZeroTask
                (
                byte[] buffer,
                long   bufferoffset,
                long   count
                ) : 
                base(0, buffer, bufferoffset, count)
            {
            }

        #endregion
        #region Public operations

        protected override void OnStart()
            {
            Exception error = null;

            // Any exception from Array.Clear, such as a slice that falls outside the buffer, is
            // passed to SetComplete instead of being thrown. Callers therefore see it the same way
            // as a failed repository read.
            try
                {
                // Blanket
                System.Array.Clear(this.Buffer, this.BufferOffset, this.Length);
                }
            catch (Exception exception)
                {
                error = exception;
                }

            SetComplete(error);
            }

		#endregion
		}
	}
