/*
 * Keeps one search object per catalog and digest, and one parsed keyword index per content key,
 * creating each on first request and reusing it afterwards. GetSearchObjects builds or fetches
 * objects under the inherited Lock, then requeries each outside it. GetKeywordIndex guards its own
 * dictionary with a separate lock. Debug tracing depends on the trace flag, except keyword
 * parsing, which is always logged.
 */
using QUASADEX.Catalog.Implementation.SearchManager;
using Common;
using QUASADEX.Catalog.Keywords;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Database.Parameters;
using QUASADEX.Diagnostics;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Catalog.Search
{
    class CatalogSearchManager : CatalogSearchManager00Abstract
    {
        public CatalogSearchManager(IExecutionTarget et)
            : base(et)
        {
            _searchobjects = new Dictionary<SessionIdentifier, CatalogSearchObject>();

            _keywordindexes = new Dictionary<SessionIdentifier, IKeywordIndexObject>();
        }
        
        #region object

        public override string ToString() => GetType().Name;

        #endregion

        /// <summary>
        /// Re-read on each access, so enabling the trace flag takes effect without recreating the
        /// manager.
        /// </summary>
        protected bool Verbose => Common.ClassTrace.IsTraceEnabled(typeof(CatalogSearchManagerTraceFlag));

        protected void Trace(bool condition, string message)
        {
            if (condition)
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();
        }

        /// <summary>
        /// Shorthand that logs only when the trace flag is enabled.
        /// </summary>
        protected void Trace(string message) => Trace(Verbose, message);

        #region IServiceProvider

        public override StereoType GetKind() => new CatalogSearchManagerStereoType();
        
        #endregion

        /// <summary>
        /// Every returned object is requeried, reused ones included. A digest listed twice yields
        /// the same object twice, which is then requeried twice.
        /// </summary>
        public override IEnumerable<ICatalogSearchObject> GetSearchObjects(ICubeStorage catalog, IEnumerable<byte[]> digests)
        {
            IEnumerable<CatalogSearchObject> objects;

            lock (Lock)
            {
                // Objects are created under the lock, but the requeries are queued after it is
                // released.
                objects = digests.Select(e => AcquireObjectSynchronized(catalog, e)).ToList();
            }

            foreach (var sobj in objects)
                sobj.Requery();

            return objects;
        }

        public IKeywordIndexObject GetKeywordIndex(CatalogResultItem item)
        {
            IKeywordIndexObject ki;

            // Unlike search objects, the key is the content key itself, not a hash.
            var key = new SessionIdentifier(item.ContentKey);

            // The keyword index is parsed once per content key while the lock is held, so
            // concurrent callers wait for the first parse instead of repeating it.
            lock (_keywordindexes)
            {
                if(!_keywordindexes.TryGetValue(key, out ki))
                {
                    Trace(true, "R3417-02: parsing keyword-index " + item.ContentKey.Data.To7String() + " ...");

                    ki = new KeywordIndexParser()
                        .WithCatalogContainer(item)
                        .Load(item);

                    _keywordindexes.Add(key, ki);
                }
            }

            return ki;
        }

        private CatalogSearchObject AcquireObjectSynchronized(ICubeStorage catalog, byte[] digest)
        {
            CatalogSearchObject sobj;

            // Keyed by the SHA-256 of catalog URI plus digest, so the same digest in two catalogs
            // gives two objects. The caller must hold Lock.
            var k = new SessionIdentifier((catalog.URI + ":" + digest.ToBase32()).ToSHA256(), false);

            // A later call with the same catalog URI and digest returns the object stored here.
            if (!_searchobjects.TryGetValue(k, out sobj))
            {
                sobj = new CatalogSearchObject(this, catalog, digest);

                _searchobjects.Add(k, sobj);

                Trace("search object " + digest.To7String() + " created.");
            }

            return sobj;
        }

        /// <summary>
        /// Entries are added but never removed here, so objects live as long as the manager.
        /// </summary>
        readonly Dictionary<SessionIdentifier, CatalogSearchObject> _searchobjects;

        readonly Dictionary<SessionIdentifier, IKeywordIndexObject> _keywordindexes;
    }
}
