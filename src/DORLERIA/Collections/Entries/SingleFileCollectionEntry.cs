/*
 * Local collection entry that exposes one file from disk as a single-element change set; acquiring
 * it completes immediately.
 */
using System;
using System.IO;
using System.Linq;

using DORLERIA.Collections;
using DORLERIA.Collections.Abstract;
using DORLERIA.Changes;
using DORLERIA.Content;
using DORLERIA.Content.Streams;
using DORLERIA.Diagnostics;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;

namespace DORLERIA.Collections.Entries
{
    internal class SingleFileCollectionEntry : CollectionEntry
    {
        public override bool IsLocal { get => true; }
        public string LocalPath { get; }

        public SingleFileCollectionEntry(ICollectionPresenter parent, Uri uri, string localpath) : base(parent, uri.ToString())
        { 
            LocalPath = localpath; 
            AddHandler<AcquireEvent>(ProcessAcquire); 
        }

        public ChangeSet GetChangeSet()
        {
            var cs = ChangeSetFactory.CreateChangeSet();

            IStreamContent c = new DORLERIA.Content.AdHocStreamContent(File.OpenRead(this.LocalPath), true);
            var f = ChangeSetFactory.File(this.URI.Segments.Last(), c);
            cs.AddElement(f);

            return cs;
        }

        private void ProcessAcquire(AcquireEvent e)
        {
            e.Complete();
        }

    }
}
