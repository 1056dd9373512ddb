/*
 * Collects pending key object changes and writes them to a catalog in one batch. Objects are keyed
 * by key ID, so a later Add for the same ID replaces the earlier entry. Apply issues updates and
 * deletes according to each object's persist state, commits once, then tells every queued object
 * the catalog work is complete and empties the queue.
 */
using System.Collections.Generic;
using Security.Interfaces.Catalogs;
using System.Diagnostics;
using Security.Interfaces;
using Security.Diagnostics;
using Common;

namespace Security.KeyStores
{
    internal class CatalogUpdateQueue
    {
        private readonly SortedList<byte[], KeyObject> _objects;

        public CatalogUpdateQueue()
        {
            _objects = new SortedList<byte[], KeyObject>(new ByteArrayComparer());
        }

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(KeyStoreUpdateQueueTraceFlag));
        
        /// <summary>
        /// The Conditional attribute removes calls, including building their message strings, from
        /// builds without DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        protected void Trace(string message)
        {
            if (Verbose)
            {
                Log.CreateDebug()
                    .WithHeader("[{0,-30}] {1}", GetType().Name, message)
                    .Submit();
            }
        }

        public void Add(KeyObject seo)
        {
            _objects[seo.KeyID] = seo;
        }

        public void Apply(ICatalog catalog)
        {
            Trace("apply to ["+catalog+"] with "+_objects.Count+" items ...");

            // The sorted list applies changes in key ID order as given by ByteArrayComparer;
            // entries whose persist state is neither insert nor delete are not sent to the
            // catalog.
            foreach(var item in _objects.Values)
            {
                if (item.PersistState is KeyInsertIntoCatalog)
                {
                    Trace("update "+item.KeyID.To7String());
                    catalog.Update(item);
                }
                else if (item.PersistState is KeyDeleteFromCatalog)
                {
                    Trace("delete "+item.KeyID.To7String());
                    catalog.Delete(item.KeyID);
                }
            }

            // If Commit throws, no CatalogCompleted call happens and the queue keeps its entries.
            catalog.Commit();

            foreach(var item in _objects.Values)
            {
                // Every queued object is notified, including those that caused no catalog call.
                item.CatalogCompleted();
            }

            _objects.Clear();
        }
    }
}
