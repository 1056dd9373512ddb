/*
 * Turns catalog search result items into items that carry a dynamic URI and HTML content, caching
 * one rendering per item. On a miss, Lookup has Generate render the item to HTML and store the
 * UTF-8 bytes in the session cache stream repository. The dictionary is read and written under the
 * shared lock. Each cached entry keeps the HTML item, the digest, the base URI and the
 * destination, and ConstructUriResult builds a fresh result from it on every lookup. Items that
 * fail to render are logged and dropped.
 */
using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Storage;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Catalog.Search
{
    using DORLERIA;
    using DORLERIA.Interfaces;
    using QUASADEX.ContentTypes.Text;
    using QUASADEX.Interfaces.Converter;
    using QUASADEX.StereoTypes;

    internal class CatalogResultCache : QUASADEX.Handles.ManagerObject, QUASADEX.Interfaces.ICatalogResultCache
    {
        public CatalogResultCache(IExecutionTarget target)
            : base(target)
        {
            _cachemap = new Dictionary<string, Entry>();
        }

        #region Services

        /// <summary>
        /// Both services are fetched from ObjectFactory on every access rather than held.
        /// </summary>
        IStorageConverter StorageConverter { get { return ObjectFactory.GetService<IStorageConverter>(); } }

        ICatalogResultConverter CatalogResultConverter { get { return ObjectFactory.GetService<ICatalogResultConverter>(); } }

        #endregion


        public override string ToString()
        {
            return GetType().Name;
        }

        private void Trace(string format, params object[] args)
        {
            Log.Debug("[" + this + "] " + format, args);
        }

        public override StereoType GetKind()
        {
            return new CatalogResultCacheStereoType();
        }

        #region ICatalogResultCache Members

        public CatalogUriResultCollection ConvertToResultUriCollection(IExecutionContext ec, IEnumerable<CatalogResultItem> resultsource)
        {
            var c = new CatalogUriResultCollection(); 
            
            // A failed lookup returns null, which OfType drops, so the result can hold fewer items
            // than the source.
            c.Items = resultsource
                .Select(e => Lookup(ec, e))
                .OfType<CatalogResultItemHeader>().ToList();

            return c;
        }

        private CatalogUriResultItem Lookup(IExecutionContext ec, CatalogResultItem e)
        {
            // The key uses anchor, index, content type and content key with ":" as separator, so
            // items that match in all four share one entry.
            var k = new object[] { 
                e.Anchor, e.Index, e.ContentType, e.ContentKey
            }.ToSeparatorList(":");

            Entry p;

            // The lock guards only dictionary access and rendering runs outside it. Two callers
            // missing the same key may therefore both generate, and the later write replaces the
            // earlier one.
            lock (Lock)
            {
                _cachemap.TryGetValue(k, out p);
            }

            if (null == p)
            {
                try {
                    p = Generate(ec, e);

                    lock (Lock)
                        _cachemap[k] = p;
                }
                catch (System.Exception x)
                {
                    // Failures are not stored, so the next lookup for the same key tries again.
                    Log.Warning("[{0}] failed to generate catalog result cache entry:\n{1}", this, x.ToSummaryString());
                }
            }

            return null == p ? null : ConstructUriResult(ec, p);
        }

        private CatalogUriResultItem ConstructUriResult(IExecutionContext ec, Entry entry)
        {
            // The URI is recomputed from the cached HTML item each time; only the rendering and
            // its storage are cached.
            var uri = CatalogResultConverter.ConvertToDynamicURI(ec, entry.Item);

            return new CatalogUriResultItem(entry.Item, uri, new HtmlContentType(), entry.BaseURI, entry.Destination);
        }

        private Entry Generate(IExecutionContext ec, CatalogResultItem e)
        {
            var html = CatalogResultConverter.ConvertToHtml(ec, e);

            var sh = StorageConverter.ConvertToStorageHandle(ec, new SessionCacheStorageLocator());

            var cache = sh.GetService<IStreamRepository>();

            var digest = cache.Put(new System.IO.MemoryStream(html.HtmlContent.ToUTF8()), null);

            Trace("PUT {0} into {1}.", digest.To20String(), cache);

            return new Entry(html, digest);
        }

        #endregion

        /// <summary>
        /// Destination comes from the item's document identifier. BaseURI is copied only when the
        /// item has one and otherwise stays null.
        /// </summary>
        class Entry
        {
            public readonly CatalogHtmlResultItem Item;

            public string BaseURI;

            public readonly byte[] Digest;

            public string Destination;

            public Entry(CatalogHtmlResultItem item, byte[] d)
            {
                Item = item;
                Digest = d;
                Destination = item.DocumentIdentifier;

                if (null != item.BaseURI)
                {
                    BaseURI = item.BaseURI;
                }
            }
        }

        private readonly Dictionary<string, Entry> _cachemap = null;
    }
}
