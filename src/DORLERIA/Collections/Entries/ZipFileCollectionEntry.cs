/*
 * Read-only local entry that exposes a zip archive through a projector. The archive namespace is
 * built lazily from the stream given to the constructor, or from LocalPath when no stream was
 * given. ValidateProjector wraps that namespace in a nested projector that forwards IO, listing
 * and stats calls to it. Opening a file reads its stats and returns the entry's content stream.
 */
using System;
using System.IO;

using DORLERIA.Collections;
using DORLERIA.Collections.Abstract;
using DORLERIA.Content;
using DORLERIA.Extensions;
using DORLERIA.FileSystems;
using DORLERIA.Namespaces;

namespace DORLERIA.Collections.Entries
{
    internal class ZipFileCollectionEntry : LocalCollectionProjectorEntry
    {
        private readonly Lazy<ZipFileNamespace> _zipns;
        private readonly Stream _zipcontent;

        public override bool IsWritable { get => false; }

        public ZipFileCollectionEntry(ICollectionPresenter parent, Uri uri, string localpath, Stream content = null) : base(parent, uri, localpath)
        {
            _zipns = new Lazy<ZipFileNamespace>(ValidateNamespace);
            _zipcontent = content;
        }

        /// <summary>
        /// A supplied stream takes precedence over LocalPath.
        /// </summary>
        private ZipFileNamespace ValidateNamespace()
        {
            var result = new ZipFileNamespace();
            if (_zipcontent != null)
                result.Source = _zipcontent;
            else
                result.Source = this.LocalPath;

            return result;
        }

        /// <summary>
        /// Each call creates a new projector, but every one of them shares the single lazily built
        /// namespace.
        /// </summary>
        protected override IFileSystemProjector ValidateProjector()
        {
            return new ZipFileSystemProjector(_zipns.Value);
        }

        private class ZipFileSystemProjector : IFileSystemProjector
        {
            private readonly ZipFileNamespace _zipns;

            public string CollectionName { get => throw new NotSupportedException(); }
            public string WorkspaceURI { get => this.URI; }
            public INamespaceIO IO { get => _zipns; }
            public IRepositoryLocator DefaultRepository { get => null; }
            public string URI { get; }

            public ZipFileSystemProjector(ZipFileNamespace zipns) { _zipns = zipns; }

            public void Dispose() { }
            public void CreateDirectory(string pathspec) => this.IO.CreateDirectory(pathspec);
            public System.Collections.Generic.IEnumerable<string> GetFiles(string pathspec) => this.IO.GetFiles(pathspec);

            public void Delete(string pathspec)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// The mode and access arguments are ignored, and the result depends only on the
            /// entry's content. A ZipFileContent yields its stream, any other content throws
            /// NotSupportedException, and missing content throws ArgumentException.
            /// </summary>
            public Stream OpenFile(string pathspec, FileMode mode = FileMode.OpenOrCreate, FileAccess access = FileAccess.ReadWrite)
            {
                var stats = this.Stats(pathspec);
                Stream result;

                if (stats.Content is ZipFileContent zip)
                    result = zip.GetContent();
                else if (stats.Content != null)
                    throw new NotSupportedException("E4476-12: content [" + stats.Content?.ToString() + "] was not supported.");
                else
                    throw new ArgumentException("E4476-13: content unavailable.");

                return result;
            }

            public Changes.Change Stats(string pathspec) => this.IO.GetStats(pathspec);
        }
    }
}
