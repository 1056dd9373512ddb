/*
 * Read-only, non-local collection entry whose file system is a PublicationCacheProjector that is
 * created on first use. Acquiring it completes immediately and does no mounting work.
 */
using System;

using DORLERIA.Collections;
using DORLERIA.Collections.Abstract;
using DORLERIA.Content;
using DORLERIA.FileSystems;
using DORLERIA.Content.Streams;
using DORLERIA.Diagnostics;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;
using DORLERIA.Publications;

namespace DORLERIA.Collections.Entries
{
    internal class PublicationCacheCollectionEntry : CollectionEntry
    {
        private readonly Lazy<PublicationCacheProjector> _projector;

        public override bool IsLocal { get => false; }
        public override IFileSystemProjector FS { get => Projector; }
        public string CollectionName { get => "quasadex:built-in:search-results"; }
        public IRepositoryLocator DefaultRepository { get => null; }
        public INamespaceIO IO { get => Projector; }
        public override bool IsWritable { get => false; }
        protected PublicationCacheProjector Projector { get => _projector.Value; }

        public PublicationCacheCollectionEntry(ICollectionPresenter parent, string uri) : base(parent, uri)
        {
            // The projector is built only when FS, IO or Projector is first read, and that one
            // instance is reused from then on.
            _projector = new Lazy<PublicationCacheProjector>(() => new PublicationCacheProjector());
            AddHandler<AcquireEvent>(ProcessAcquire);
        }

        /// <summary>
        /// Completes the acquire task without supplying a projector and without changing state.
        /// </summary>
        private void ProcessAcquire(AcquireEvent e)
        {
            e.Complete();
        }

    }
}
