/*
 * Fills a slice of a caller's buffer with decoded bytes from one repository segment, working
 * asynchronously and reporting the result through SetComplete. Begin looks for the segment's
 * stream in the local stream cache. If the stream is not there, the task asks CIO for download
 * locations and tries them one after another, and each download's continuation either starts the
 * read or moves on to the next location. Reading opens the cached stream and stacks an optional
 * protector and an optional decompressor on it. It then discards bytes up to the content offset
 * and chains asynchronous reads until Length bytes have arrived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Common;
using DORLERIA;
using DORLERIA.Diagnostics;
using DORLERIA.Streams;
using DORLERIA.Streams.IO;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Segments;
using DORLERIA.Exceptions;
using Security.Streams;

namespace DORLERIA.Streams.IO.Read
    {
	internal class RepositoryReadStreamTask : RepositoryReadBufferBaseTask
		{
		#region Public construction

		/// <summary>
		/// The skip offset passed to the base is the segment's content offset plus the caller's:
		/// 0x100 and 0x20 give 0x120 decoded bytes to discard before copying.
		/// </summary>
		public RepositoryReadStreamTask
                (
                RepositorySegment rseg,
                long              contentoffset,
                byte[]            buffer,        int offset,
                int               count
                ) : base(rseg.ContentOffset + contentoffset, buffer, offset, count)
			{
			this.Segment = rseg ?? throw new ArgumentNullException("rseg");
            // Both the cache lookup and the download use this key, so a segment without one is
            // rejected at construction.
            Check(rseg.StreamKey != null, "E4304-03: stream-key required.");
			}

		#endregion
		#region Internal attributes

        protected    RepositorySegment    Segment { get; }

		protected CompressionMethod Compression => this.Segment.Compression;
        protected        Stream                CompressStream { get; private set;}
        protected        Stream                ProtectStream  { get; private set;}
        protected        Stream                Source         { get; private set;}
        protected byte[]                StreamKey      => this.Segment.StreamKey;
        protected RepositoryLocatorList DownloadLocations { get; private set;}
        protected override bool Verbose => base.Verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIA.Diagnostics.DORLERIARepositoryDownloadTraceFlag));

		#endregion
		#region Public operations

        public override string ToDebugString(int depth)
            {
            return
                "RepositoryReadStream(" + this.ID + ", " + DigestFormatter.To20String(this.StreamKey) + ", [" + 
                this.Segment.StreamOffset.ToString("X6") + ".." + this.Segment.StreamLength.ToString("X6") + 
                "], <" + this.ContentOffset.ToString("X5") + ".." + (this.ContentOffset + Segment.ContentLength).ToString("X5") + ">, " + 
                this.Length.ToString("X6") + ")";
            }

        public override void Begin()
			{
			// Any exception here is delivered through SetComplete instead of being thrown to the
			// caller. That includes the one thrown when no download location exists.
			try 
	            {
				// Try to find stream in local cache (if there).

				if (!Manager.LocalStreamCache.Head(StreamKey))
					{
					Trace(Verbose, "M4375-03: stream " + DigestFormatter.To20String(StreamKey) + " not found in [" + Manager.LocalStreamCache + "], trigger download request ...");
					 
					// Trigger a download request to find repositories.
					DownloadRequestTrigger();
					}
				else
					{
					ReadBegin();
					}
				}
			catch (System.Exception exception)
				{ 
				SetComplete(exception);
				}
			}

		#endregion
		#region Private operations

        private void DownloadRequestTrigger()
	        {
	        DownloadRequestEventArgs result = CIO.TriggerDownloadRequest2(StreamKey);

            Trace(Verbose, "U4305-01: stream " + DigestFormatter.To20String(StreamKey) + " found " + result.Repositories.Count + " location(s):", result.Repositories.Locators.ToSeparatorList(), Log.GetStackTrace());

	        DownloadLocations = result.Repositories;

	        // Start to internally download first one.
	        if (!DownloadTryNext())
		        {
		        throw new RepositoryRequiredException("E4305-02: no download locations found.");
		        }
	        }

		private bool DownloadTryNext()
			{
			Check(CIO != null);

			bool result;
			// The loop body runs once. It either starts a download and returns true, or returns
			// false when no locations are left.
			while(true)
				{	
				IRepositoryLocator repository = DownloadLocations.GetNext();

				if(repository != null)
					{
					Trace(Verbose, "M4291-03: stream " + DigestFormatter.To20String(Segment.StreamKey) + " download from " 
						+ repository.Location.Quote() + " ...");

					// Get stream from repository (net).
					RepositoryDownloadStreamTask src = new RepositoryDownloadStreamTask(repository, Segment.StreamKey);

					// Register the task (feedback reported during read to higher level monitors/ctrls).
					CIO.RegisterTask(src);
				
					// The continuation runs whatever the download's outcome, so DownloadCompleted
					// sees failures as well as successes.
					src.Start().ContinueWith(t => DownloadCompleted(t));

					// Exit
					result = true;
					}
				else
					result = false;

				break;
				}

             return result;
			}

		private void DownloadCompleted(Task<RepositoryReadResult> task)
			{
			// For a faulted task this holds the aggregate of its errors; it is null when the task
			// did not fault.
			Exception exception = task.Exception;

			if (exception != null)
				{
				// Download failed ... but there may be other repositories to try.
                _downloaderrors = _downloaderrors ?? new List<Exception>();
				_downloaderrors.Add(exception);

                // Try next repository and if succeeded we exit ... otherwise continue to signal a complete with error ...
                if (DownloadTryNext()) return;

                // Once every location has failed, all the collected errors are combined into the
                // inner exception of a single error reported to the caller.
                exception = new RepositoryRequiredException("E4305-02: download failed.", _downloaderrors.CombineToOne());
			    SetComplete(exception);
                }
			else
			    {
				ReadBegin();
				}
			}
		
		private void ReadBegin()
			{
			try 
				{
				// Source must still be unset, so the cascade is opened at most once per task.
				Check (this.Source == null);
					
				this.Source = Manager.LocalStreamCache.Get(Segment.StreamKey); // w/o Position after completion.

				Stream cascade = this.Source;

				// Protection.

				ProtectionParameters pp = Segment.Protection;

				// The protector wraps the raw cached stream and the decompressor reads from the
				// protector, so data is unprotected before it is decompressed. Each layer is used
				// only when the segment asks for it.
				if (pp != null)
					{
					StreamRange range = new StreamRange() 
												{
												Offset = Segment.StreamOffset, 
												Length = Segment.StreamLength
												};

					// Create a protector stream.
					ProtectStream protector = DORLERIA.Streams.ProtectorFactory.Open(cascade, pp, range);

					this.ProtectStream = protector;
					cascade = protector;
					}

				// Compression.

				if (this.Compression != CompressionMethod.None)
					{
					this.CompressStream = CreateDecompressStream(cascade);
					cascade = this.CompressStream;
					}

				// Skip over content offset.
				// When segment offset is equal to content offset (the start of content || non mini embedded segments (small files))
				// we should not process than skipping whole stream.
                if (0 < ContentOffset)
                    {
					// The cascade is read forward only, so the leading ContentOffset bytes are
					// read and thrown away. With ContentOffset 0, nothing is read.
					StreamExtensions.CopySection(cascade, NullWriteStream.Instance, ContentOffset);
                    }

				// Kick-off the reading process ...
				ReadStart(cascade); 
				}
			catch (Exception exception)
				{ 
                Warning(ShowWarnings, "M4291-07: repository reading error [" + exception.GetType().Name + "]:", exception);

				SetComplete(exception);
				}
			}

		private void ReadStart(Stream cascade)
			{
			// Each read targets the unfilled tail of the slice. With Length 100 and 60 bytes
			// already read, it writes at BufferOffset+60 for up to 40 bytes. The cascade is passed
			// as the async state so ReadCompleted can finish the call on it.
			Check(this.Result.Bytes < this.Length);

			// Submit an async read request.
			cascade.BeginRead(
				this.Buffer, this.BufferOffset + this.Result.Bytes, this.Length - this.Result.Bytes,   // Local buffer positioning.
				(ar) => ReadCompleted(ar), cascade);
			}

		private void ReadCompleted(System.IAsyncResult ar)
			{
			Stream cascade;

            Exception error = null;
            bool continued = false;

            try
                {
                cascade = (Stream) ar.AsyncState;
                int readbytes = cascade.EndRead(ar);

                // A zero-byte read means the cascade ended before the slice was filled, and this
                // is treated as an error.
                Check (readbytes > 0, "E4315-06: expected non-zero number of bytes.");
                Check (this.Result.Bytes + readbytes <= this.Length);

                this.Result.Bytes += readbytes;

                // Repeat the cascade read operation for the corresponding offset.
                if (this.Result.Bytes < this.Length)
                    {
                    ReadStart(cascade); 
                    // Marks that another read is pending, so completion is held back until the
                    // last read finishes.
                    continued = true;
                    }
                else
                    {
                    // All done 
                    this.CompressStream?.Dispose();
                    this.ProtectStream?.Dispose();
                    this.Source.Dispose();
                    }
                }
            catch (Exception _error)
                {
                error = _error;
                }

            if (!continued)
                {
                // Runs only when no further read is pending, with a null error on success or the
                // caught exception on failure.
                SetComplete(error);
                }
			}
        private Stream CreateDecompressStream(Stream cascade)
			{
			Stream result;
			switch (this.Compression)
				{
				case CompressionMethod.GZIP:    
					// leaveOpen is true, so disposing this stream leaves the protector or source
					// open. ReadCompleted disposes each layer itself.
					result = new GZipStream(cascade, CompressionMode.Decompress, true);
					break;
				default:
					// Any method other than GZIP throws here, and ReadBegin catches it and
					// completes the task with that error.
					throw new NotSupportedException("E4259-18: compression method " + Compression + " was not supported.");
				}

			return result;
			}

		#endregion
		#region Private data

        /// <summary>
        /// Created on the first failed download, it grows by one entry for each location that
        /// fails.
        /// </summary>
        private List<Exception> _downloaderrors;

		#endregion
        }
    }
