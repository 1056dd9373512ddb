/*
 * Thread-safe map from location strings to credential objects, for subclasses that react to
 * invalidation. Registering adds or replaces the credential at a location, and querying returns
 * null for unknown locations. Invalidating removes every location that holds a given credential
 * reference and then hands those locations to the abstract InvalidateLocations.
 */
using QUASADEX.Diagnostics;
using QUASADEX.Interfaces;
using Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace QUASADEX.Security
{
    public abstract class CredentialCollection : ICredentialCollection
    {
        public override string ToString () => this.GetType().Name;

        /// <summary>
        /// Tracing needs both a DEBUG build, because of the Conditional attribute on Trace, and
        /// this trace flag enabled.
        /// </summary>
        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(CredentialCollectionVerboseTraceFlag));

        [Conditional("DEBUG")]
        protected void Trace(string message)
        {
            if (Verbose)
            {
                Common.Log.Debug("[{0,-30}] {1}", this, message);
            }
        }

        #region Variables

        private readonly object _syncroot = new object();
        readonly Dictionary<string, Object> _map;
        #endregion

        protected CredentialCollection ()
        {
            _map = new Dictionary<string, object>();
        }


        #region ICredentialCollection methods

        protected abstract void InvalidateLocations ( IEnumerable<string> locations );

        public void RegisterCredential ( string location, object credential )
        {
            lock ( _syncroot )
            {
                // Credentials are compared by reference, so registering the same object again at a
                // location changes nothing.
                if ( !_map.TryGetValue( location, out var prev ) )
                {
                    _map.Add ( location, credential );
                    Trace($"register {location} credential [{credential}] added.");
                }
                else
                if ( credential != prev )
                {
                    _map[location] = credential;
                    Trace($"register {location} credential [{credential}] replaced.");
                }
            }
        }

        public object QueryCredential ( string location )
        {
            object cookie;

            lock ( _syncroot ) _map.TryGetValue ( location, out cookie );

            return cookie;
        }

        /// <summary>
        /// Returns the number of locations removed. For example, one credential registered at "a"
        /// and "b" returns 2 and passes {a, b} on.
        /// </summary>
        public int InvalidateCredential ( object credential )
        {
            int cnt   = 0;

            var list =  new HashSet<string>();

            Trace($"credential [{credential}] invalidating ...");

            lock ( _syncroot )
            {
                foreach ( var kvp in _map.Where ( e => e.Value == credential ).Select ( e => e.Key ).ToList() )
                {
                    list.Add ( kvp );
                    _map.Remove ( kvp );
                    cnt++;
                    Trace($"invalidate {kvp} credential [{credential}] removed.");
                }
            }

            // Runs outside the lock and is called even with an empty set when nothing matched.
            InvalidateLocations(list);

            return cnt;
        }

        #endregion
    }
}
