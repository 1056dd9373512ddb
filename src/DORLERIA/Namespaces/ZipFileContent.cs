/*
 * Presents one ZIP entry as stream content that is filled on demand. On the first AcquireStream a
 * cache stream is allocated and the parent namespace copies the entry's decompressed bytes into
 * it. CloseStream disposes that stream and arms a new lazy, so the next acquisition reads the
 * entry again.
 */
using DORLERIA.Changes;
using DORLERIA.Content;
using DORLERIA.Interfaces;
using DORLERIA.Streams.Caching;
using Common;
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using static Common.Stateful.StatefulObject;

namespace DORLERIA.Namespaces
{
    public class ZipFileContent : DynamicStreamContent
    {
        protected ZipArchiveEntry Entry { get; }

        protected ZipFileNamespace Parent { get; }

        public ZipFileContent(ZipFileNamespace parent, ZipArchiveEntry entry)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            this.Parent = parent;
            this.Entry = entry;
            // Only sets up the lazy here; nothing is read from the archive until AcquireStream
            // runs.
            this.InvalidateContent();
        }

        private void InvalidateContent()
        {
            _content = new Lazy<Stream>(this.ValidateContent);
        }

        Lazy<Stream> _content;

        /// <summary>
        /// Runs at most once per lazy. The copy goes through the parent's ReadContent, so it takes
        /// the parent's lock.
        /// </summary>
        private Stream ValidateContent()
        {
            var result = CacheStreamManager.Instance.Allocate();
            this.Parent.ReadContent(result, this.Entry);
            return result;
        }

        protected override Stream AcquireStream()
        {
            return this._content.Value;
        }

        protected override void CloseStream()
        {
            // Does nothing if the stream was never acquired. Otherwise the lazy is replaced after
            // disposal so that a later AcquireStream does not return the disposed stream.
            if (this._content.IsValueCreated)
            {
                this._content.Value.Dispose();
                this.InvalidateContent();
            }
        }
    }
}
