/*
 * Parent contract for collection entries, combining the factory and service lookup with a manifest
 * cache and change notification per entry.
 */
using System;

using DORLERIA.Changes;
using DORLERIA.Manifest;

namespace DORLERIA.Collections.Abstract
{
    interface ICollectionPresenter
        : ICollectionFactory
        , IServiceProvider
    {
        IManifestCache ManifestCache { get; }

        void NotifyChange(CollectionEntry entry, ChangeSet cset);
    }
}
