using QUASADEX.Extensions;
using QUASADEX.Identity.Abstract;
using QUASADEX.Interfaces;

using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Identity.Manager
{
    internal class IdentityKeyDictionary
    {
        public readonly IIdentityManagerToEntry Parent;

        private readonly object _syncroot = new();

        private readonly Dictionary<string, IdentityKeyEntry> _dict = new();

        public IdentityKeyDictionary(IIdentityManagerToEntry parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// Returns a snapshot taken under the lock, so callers can enumerate it without holding the
        /// lock.
        /// </summary>
        public IEnumerable<IPrincipalHandle> Handles
        {
            get
            {
                lock (_syncroot)
                {
                    return _dict.Values.SelectMany(e => e.GetHandles()).ToList();
                }
            }
        }

        /// <summary>
        /// Returns false only when the key is absent and create is false.
        /// </summary>
        public bool TryGetEntry(string keyid, bool create, out IdentityKeyEntry entry)
        {
            IdentityKeyEntry add = null;

            lock (_syncroot)
            {
                if (!_dict.TryGetValue(keyid, out entry))
                {
                    if (create)
                    {
                        add = new IdentityKeyEntry(Parent, keyid);
                        entry = add;
                        _dict.Add(keyid, entry);
                    }
                }
            }

            // must outside lock to avoid interlocking threads ...

            if (add != null)
            {
                // The new entry is already visible in the dictionary, so another thread can obtain
                // it before the parent has been told about it.
                Parent.AddQualifierEntry(keyid, add);
            }

            return entry != null;
        }

        /// <summary>
        /// The requery method tells all entries that they must re-create their	  
        /// entries using their registered handle and the new trust statement.   
        /// </summary>
        /// <remarks>
        /// The method enumerates the handles and deleivers a Requery event to all
        /// entries that have a resolved handle.
        /// </remarks>
        public void RequeryAll(Func<IPrincipalHandle, bool> filter = null)
        {
            lock (this._syncroot)
            {
                // Entries without a bound principal are skipped, so the filter only ever sees
                // non-null principals. Requery only starts a task, so the lock is not held while
                // refreshes run.
                foreach (IdentityKeyEntry entry in this._dict.Values.Where(e => e.Principal != null).Where(e => filter == null || filter(e.Principal)))
                {
                    entry.Requery();
                }
            }
        }
    }

}
