/*
 * Catalog search: the manager returns search objects for a catalog storage and a sequence of
 * digests. Each object hands a result source to the callback given to BeginGetResultItems, which
 * also takes an optional context defaulting to null.
 */
using System;
using System.Collections.Generic;
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;

namespace QUASADEX.Interfaces
{

/// <summary>
/// Delegate that yields result items when invoked, so the callback receives a source to enumerate
/// rather than the items themselves.
/// </summary>
public delegate IEnumerable<CatalogResultItem> CatalogResultItemSource();

public interface ICatalogSearchObject
{
    // Catalog item digest key.
    byte[] SearchKey { get; }

    // Search for publications in the catalog.
    void BeginGetResultItems(Action<CatalogResultItemSource> handler, object context = null);
}

public interface ICatalogSearchManager : IHandle
{
    IEnumerable<ICatalogSearchObject> GetSearchObjects(ICubeStorage catalog, IEnumerable<byte[]> digests);
}

}
