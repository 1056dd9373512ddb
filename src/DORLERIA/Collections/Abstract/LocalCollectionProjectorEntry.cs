/*
 * Base for projector entries tied to a local path: it reports IsLocal as true, stores the path
 * given, and passes the URI to the base as a string.
 */
using System;

namespace DORLERIA.Collections.Abstract
{
    abstract class LocalCollectionProjectorEntry : CollectionProjectorEntry
    {
        protected string LocalPath { get; }
        public override bool IsLocal => true;

        protected LocalCollectionProjectorEntry(ICollectionPresenter parent, Uri uri, string localpath)
            : base(parent, uri.ToString())
        {
            LocalPath = localpath;
        }
    }
}
