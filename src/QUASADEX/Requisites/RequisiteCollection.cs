/*
 * Maps identifier strings to requisite enablers, with every map access under a lock on the
 * dictionary. Callers register enablers with AddRequisite, then look them up directly or ask
 * TryAcquireRequisite to start acquisition. The result of acquisition, or a missing-requisite
 * error, always comes back through the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QUASADEX.Interfaces;
using QUASADEX.Exceptions;
using Common;

namespace QUASADEX.Requisites
{
    /// <summary>
    /// Represents a collection or requisites in a given scope
    /// </summary>
    public class RequisiteCollection
    {
        readonly Dictionary<string,IRequisiteEnabler>           _enablermap;

        public RequisiteCollection ()
        {
            _enablermap = new Dictionary<string, IRequisiteEnabler>();
        }

        public IEnumerable<string> Identifiers => GetIdentifiers();

        /// <summary>
        /// Returns true when the identifier is new or now maps to a different enabler reference,
        /// and false when the same enabler was already registered.
        /// </summary>
        public bool AddRequisite ( string identifer, IRequisiteEnabler enabler )
        {
            var prev = false;

            lock ( _enablermap )
            {
                if ( !_enablermap.TryGetValue ( identifer, out var current ) || current != enabler )
                {
                    _enablermap[identifer] = enabler;
                    prev = true;
                }
            }

            return prev;
        }

        public IRequisiteEnabler GetRequisite ( string identifier )
        {
            IRequisiteEnabler         enabler;

            lock ( _enablermap )
                _enablermap.TryGetValue ( identifier, out enabler );

            return enabler;
        }

        public void TryAcquireRequisite(string identifier, Action<object, Exception> callback)
        {
            IRequisiteEnabler       enabler;

            lock ( _enablermap )
                _enablermap.TryGetValue(identifier, out enabler);

            // The enabler is called after the lock is released, so a slow or re-entrant TryAcquire
            // does not block other calls on this collection.
            if (enabler != null)
            {
                enabler.TryAcquire(callback);
            }
            else callback.Invoke(null, new RequisiteMissingException("E2977-22: requisite " + identifier.Quote() + " was not found."));
        }

        private IEnumerable<string> GetIdentifiers()
        {
            IEnumerable<string>     repart;

            lock (_enablermap)
            {
                // The keys are copied under the lock, so callers enumerate a snapshot that later
                // additions cannot change.
                repart = _enablermap.Keys.ToList();
            }

            return repart;
        }
    }
}
