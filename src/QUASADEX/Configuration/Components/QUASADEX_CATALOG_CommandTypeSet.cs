/*
 * Lists catalog types for registration through ITypeSet. GetTypes returns the same nine-element
 * static array on each call, and one entry is the interface IStorageReadStreamCacheKey. Each type
 * name has the global:: prefix, so it resolves from the root namespace.
 */
using System;
using System.Collections.Generic;
using Common;

namespace QUASADEX.Configuration.Components
{
    public class QUASADEX_CATALOG_CommandTypeSet : ITypeSet
    {
        static private readonly Type[] _types = new []{typeof(global::QUASADEX.Catalog.CatalogController), typeof(global::QUASADEX.Catalog.CatalogImportAgent), typeof(global::QUASADEX.Catalog.AnchorPersonalizedDecorator), typeof(global::QUASADEX.Catalog.DynamicPathParser), typeof(global::QUASADEX.Catalog.ProtectedFileStore), typeof(global::QUASADEX.Catalog.NamespaceFileStore), typeof(global::QUASADEX.Catalog.ServerCacheRepository), typeof(global::QUASADEX.Catalog.ChainController), typeof(global::QUASADEX.Catalog.Abstract.IStorageReadStreamCacheKey)};

        public IEnumerable<Type> GetTypes() => _types;
    }
}
