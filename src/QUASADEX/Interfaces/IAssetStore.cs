using System;
using System.Collections.Generic;
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Commands.Asset.Results;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;

namespace QUASADEX.Interfaces
{

/// <summary>
/// Store keyed by asset identifier. Passing null for a filter or type selects everything. After
/// Shutdown the store should not be used any more.
/// </summary>
public interface IAssetStore
{
    // A complete list of all assets.
    IEnumerable<AssetResultItem> Assets { get; }

    // Get the object associated with the specific goal and sequence number.
    IEnumerable<IAssetItem> Get(IAssetIdentifier id, Type kind = null);

    // Get the object associated with the specific goal and sequence number.
    IEnumerable<AssetResultItem> GetResult(IAssetIdentifier id, Func<IAssetItem, bool> filter = null);

    // Get a result for the specific goals and filter.
    IEnumerable<AssetResultItem> GetResults(Func<IAssetItem, bool> filter = null);

    // QueryObject used when importing.
    IEnumerable<object> QueryObject(object specifier, object requestor);

    // Sets an object associated with the specific goal and sequence number.
    void Set(IAssetIdentifier id, object value);

    // Shuts down the asset store.
    void Shutdown();
}

}
