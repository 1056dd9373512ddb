/*
 * Writes one stream section into the local repository. The source is hashed first, then piped
 * through optional compression and protection into a temporary file, and the resulting segment is
 * recorded before the file is installed. Writes pass through source digest, compression,
 * protection and destination digest before reaching the file. The segment therefore gets a content
 * key over the plain bytes and a stream key over the stored bytes. The temporary file name and
 * destination stream are created lazily, and Cleanup releases them after completion.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using DORLERIA.Repositories;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Caching;
using DORLERIA.Streams.Data;
using Common;
using Security.Streams;

namespace DORLERIA.Streams.IO.Write
{
    /// <summary>
    /// A specialized implementation of RepositoryWriteSectionTask with support for 
    /// compression and protection options.
    /// </summary>
    class RepositoryWriteStreamTask : RepositoryWriteSectionTask
    {
        #region Fields
        private readonly Lazy<Stream> _destination;
        private readonly Lazy<string> _temporaryfilename;
        #endregion Fields
        #region Properties

        protected CompressionMethod Compression { get; }
        private Stream CompressStream { get; set; }
        protected Stream Destination => _destination.Value;
        protected SHA256DigestWriteStream DestinationDigestStream { get; private set; }
        protected SegmentFormat Format { get; }
        protected bool IsDigestComputationRequired => true;
        protected RepositoryWriter Parent { get; }
        protected SHA256DigestWriteStream PrecomputedDigestStream { get; private set; }
        protected byte[] PrecomputedDigest { get; private set; }
        protected ProtectionParameters Protection { get; }
        protected Stream ProtectStream { get; private set; }
        protected Stream Source { get;  }
        private SHA256DigestWriteStream SourceDigestStream { get; set; }
        protected string TemporaryFileName => _temporaryfilename.Value;
        protected ILocalStreamRepository LSR => (ILocalStreamRepository)(Manager.GetStreamRepository(".", null));

        #endregion Properties
            #region Construction

        public RepositoryWriteStreamTask(RepositoryWriter parent, Stream source, StreamSection section, SegmentFormat format, ProtectionParameters protection, CompressionMethod compression)
            : base(section, 0)
        {
            Parent = parent;
            Source = source;
            Compression = compression;
            // A null argument falls back to fresh parameters, so later code can read
            // Protection.Method without a null check.
            Protection = protection ?? new ProtectionParameters();
            Format = format;
            _destination = new Lazy<Stream>(ValidateDestination);
            _temporaryfilename = new Lazy<string>(ValidateTemporaryFileName);
        }

        #endregion Construction

        public override string ToDebugString(int depth = 0)
        {
            return base.ToDebugString(depth) + "\n" +
                new { Section, Source = Source.ToString(), ContentOffset, Format, Compression, Protection }.ToDebugString();
        }

        private string ValidateTemporaryFileName()
        {
            var filename = LSR.GetTemporaryFile();
            return filename;
        }

        private Stream ValidateDestination()
        {
            // FileMode.Truncate opens an existing file and empties it, throwing if the file is
            // absent; read-write access lets the same stream be rewound and read back for
            // installation.
            var dst = File.Open(TemporaryFileName, FileMode.Truncate, FileAccess.ReadWrite);
            return dst;
        }

        /// <summary>
        /// If called, behaviors progressively release resources allocated during
        /// operation.  It optionally tolerates redundant calls, e.g., as might occur
        /// while unwinding an exception.
        /// </summary>
        /// <param name="disposing">when called, attempts to release all resources</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            CompressStream?.Dispose();
            ProtectStream?.Dispose();
            SourceDigestStream?.Dispose();
            DestinationDigestStream?.Dispose();
            Destination.Dispose();
        }

        public override void Begin()
        {
            // Completion and cleanup run in a continuation, so an exception from any step of
            // WorkAsync reaches SetComplete and the temporary file is still removed.
            Task.Factory.StartNew(() => WorkAsync().ContinueWith(Complete));
        }

        private async Task WorkAsync()
        {
            byte[] contentkey = null;
            if (IsDigestComputationRequired)
                contentkey = await ComputeDigest();

            var cascade = CascadeCreate(contentkey);
            // Rewound because ComputeDigest left the source at its end.
            Source.Position = 0;
            await Source.CopyToAsync(cascade);

            var sdata = CascadeUnwind();
            Result.AddSegment(sdata);

            // Flushed and rewound so installation reads the temporary file from its start.
            await Destination.FlushAsync();
            Destination.Position = 0;

            var installresult = await LSR.InstallStreamAsync(Destination);
            // The repository's key for the installed bytes must equal the destination digest
            // computed during the write; otherwise the task fails.
            Check(0 == Common.ByteArrayComparer.CompareS(sdata.StreamKey, installresult.StreamKey),
                "E4539-13: repository write digest mismatch.");
        }

        private void Complete(Task task)
        {
            SetComplete(task.Exception);
            // Cleanup disposes the destination only if it was opened and deletes the temporary
            // file only if a name was obtained, warning instead of failing when deletion throws.
            Cleanup();
        }

        private void Cleanup()
        {
            if (_destination.IsValueCreated)
                _destination.Value.Dispose();
            if (_temporaryfilename.IsValueCreated)
            {
                try
                {
                    File.Delete(_temporaryfilename.Value);
                }
                catch (Exception e)
                {
                    Warning(true, "W4539-12: failed to delete temporary file: " + e.Message, e);
                }
            }
        }

        private async Task<byte[]> ComputeDigest()
        {
            using (var ds = new SHA256DigestWriteStream(null))
            {
                Source.Position = 0;
                await Source.CopyToAsync(ds);
                return ds.GetDigest();
            }         
        }

        private Stream CascadeCreate(byte[] contentkey)
        {
            Stream cascade = Destination; // extension of IO cascade

            // Layers are wrapped from the file outward, so writes flow the opposite way. Example
            // with GZIP and protection: source → SourceDigest → GZip → Protect → DestinationDigest
            // → file.
            cascade = DestinationDigestStream = new SHA256DigestWriteStream(cascade);
            if (0 != Protection.Method)
            {
                // The protector gets a new parameter object carrying the method plus the content
                // key, leaving the shared Protection object unchanged.
                var protection = CreateProtection(contentkey);
                cascade = ProtectStream = ProtectorFactory.Open(cascade, protection, null);
            }
            if (0 != Compression)
                cascade = CompressStream = CreateCompressStream(Compression, cascade);
            cascade = SourceDigestStream = new SHA256DigestWriteStream(cascade);

            return cascade;
        }

        private SegmentData CascadeUnwind()
        {
            var sdata = new SegmentData();
         
            sdata.FileOffset = Section.Offset;
            sdata.FileLength = Section.Length;
            sdata.Compression = Compression;
            sdata.Protection = Protection?.Method ?? ProtectionMethod.None;
            sdata.Format = Format;

            // Disposing the compression layer writes its final block into the layers beneath, and
            // the protection layer is disposed likewise, before any digest or length is read.
            CompressStream?.Dispose();
            CompressStream = null;

            ProtectStream?.Dispose();
            ProtectStream = null;

            var contentlength = (SourceDigestStream != null)
                ? (sdata.ContentKey = StreamKeyManager.Intern(SourceDigestStream.GetDigest()), SourceDigestStream.GetComputedLength()).Item2
                : Source.Length;
            SourceDigestStream?.Dispose();
            SourceDigestStream = null;
            Check(0 < contentlength); // excludes ZERO stream

            long length = (DestinationDigestStream != null)
                ? (sdata.StreamKey = DestinationDigestStream.GetDigest(), DestinationDigestStream.Length).Item2
                : Destination.Length;
            DestinationDigestStream?.Dispose();
            DestinationDigestStream = null;
            Check(sdata.StreamKey != null);

            // Taken from the file itself, after every outer layer has been disposed.
            sdata.StreamLength = Destination.Length;
            Trace(ShowIO, "M4258-12: R-WRITE stream " + sdata.ContentKey.To20String() + " -> " + sdata.StreamKey.To20String() + " (" + contentlength + ", " + length + ") ready for caching ...");

            sdata.ContentLength = contentlength;
            sdata.ContentOffset = ContentOffset;
            return sdata;
        }

        private ProtectionParameters CreateProtection(byte[] contentkey)
        {
            var parameter = new ProtectionParameters();
            parameter.Method = Protection.Method;
            parameter.ContentKey = contentkey;
            return parameter;
        }

        private Stream CreateCompressStream(CompressionMethod compression, Stream cascade)
        {
            switch (compression)
            {
                // leaveOpen keeps the inner cascade usable when CascadeUnwind disposes the
                // compressor; any other non-zero method throws NotSupportedException.
                case CompressionMethod.GZIP: return new GZipStream(cascade, CompressionMode.Compress, leaveOpen: true);
                default: throw new NotSupportedException("E4259-18: compression method " + compression + " was not supported.");
            }
        }
    }
}
