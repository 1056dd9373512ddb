using DORLERIA.Content;
using Common;
using System;
using System.IO;

namespace DORLERIA.Local
{
    public class LocalStreamContent : DynamicStreamContent, IProvideChangeTime
    {
        private readonly string _path;
        private Stream _stream;
        private LocalStateData _lsd;
        private DateTime _openedwritetime;

        public DateTime Incarnation => File.GetCreationTimeUtc(_path);
        public DateTime ChangeTime => File.GetLastWriteTimeUtc(_path);

        protected override bool KeepWhenPinned => false;

        /// <summary>
        /// Uses the cached digest when the file is unchanged since it was cached, avoiding a
        /// rehash.
        /// </summary>
        public override byte[] OriginalDigest => (_lsd == null) ? base.OriginalDigest : _lsd.Digest;

        public LocalStreamContent(string path)
        {
            // The full path is the cache key, so relative and absolute forms of one file share an
            // entry.
            _path = Path.GetFullPath(path);
            Trace("M4424-23: ctor " + _path.Quote() + " ...");

            if (!File.Exists(_path))
            {
                throw new System.IO.FileNotFoundException("E2506-07: local file was not found.", _path);
            }

            // create a short-term file state cache to aide intermittent file system change recognition tasks (namely for Unix 
            // symbolic links)

            LocalStateData lsd;
            var fi = new FileInfo(_path);
            if (LocalStateCache.Instance.Lookup(_path, out lsd))
            {
                // An entry is used only if the write time matches exactly; otherwise the file
                // changed and the digest must be recomputed.
                if (lsd.ChangeTime == fi.LastWriteTimeUtc)
                {
                    _lsd = lsd;
                }
            }

            QueueEvent(new SetFileSizeEvent(fi.Length));
        }

        protected override bool Verbose => base.Verbose || ClassTrace.IsTraceEnabled(typeof(LocalStreamContent));

        public override string ToString() => GetType().Name + "(" + ID + ")";

        #region IStreamContent Implementation

        protected override Stream AcquireStream()
        {
            // Opens lazily and reuses one stream until CloseStream disposes it.
            if (_stream == null)
            {
                _openedwritetime = File.GetLastWriteTimeUtc(_path);
                _stream = File.OpenRead(_path);
                Trace("FS+++ [" + State + "] " + _path);
            }
            return _stream;
        }

        protected override void CloseStream()
        {
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
                Trace("FS--- [" + State + "] " + _path);
            }
        }

        #endregion IStreamContent Implementation

        protected override void Dispose(bool disposing)
        {
            CloseStream();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Whenever the digest is updated, save it.
        /// </summary>
        protected override void SetDigest(DigestCompletedEvent e)
        {
            // set the digest for the content
            base.SetDigest(e);

            // Stores the digest under the write time read when the stream was opened, so a file
            // changed while it was hashed does not pair the old digest with its new write time.
            LocalStateCache.Instance.Update(_path, _openedwritetime, e.Digest);
        }

        protected override bool ShouldCountReader(MultiplexReadStream reader) => true;
    }
}
