/*
 * Keeps an ordered list of entries, each pairing a credential selector with permission names, and
 * can be backed by a parent list whose permissions are added on lookup. A lock on the entry set
 * guards adding, enumerating and matching.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Collections;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security
{
    /// <summary>
    /// Provides a straightforward implementation of access control lists for CUBE domains.
    /// </summary>
    public class CubeNetACL
    {
        /// <summary>
        /// Returns a copy taken under the lock, so enumerating it is unaffected by later AddEntry
        /// calls.
        /// </summary>
        public IEnumerable<IAccessControlEntry> Entries => GetEntries();

        private readonly CubeNetACL _parent;

        private readonly OrderedSet<Entry> _entries = new OrderedSet<Entry>();

        public CubeNetACL ()
        {
            
        }

        public CubeNetACL (CubeNetACL parent)
        {
            _parent = parent;
        }

        public void AddEntry(ICredentialSelector selector, params string[] groupnames)
        {
            lock(_entries) {
                _entries.Add(new Entry(selector, groupnames));
            }
        }

        /// <summary>
        /// Converts the credential once, collects the permissions of every entry whose selector
        /// accepts it, then recurses into the parent with the converted parameters. Own {read,
        /// write} with parent {write, admin} gives {read, write, admin}, and no match anywhere
        /// gives an empty set.
        /// </summary>
        public IReadOnlyCollection<string> GetPermissions (object credential)
        {
            var selpar = CredentialSelectorFactory.GetSelectionParameters(credential);
            IEnumerable<string> perms;
            lock (_entries) {
                // ToList materializes the matches before the lock is released, so the parent
                // lookup runs outside this list's lock.
                perms = _entries
                    .Where(e => e.Selector.IsMember(selpar))
                    .SelectMany(e => e.Permissions)
                    .ToList();
            }

            if (_parent != null) {
                perms = perms.Union(_parent.GetPermissions(selpar));
            }

            return perms.ToHashSet();
        }

        private IEnumerable<IAccessControlEntry> GetEntries ()
        {
            lock (_entries) {
                return _entries.ToList();
            }
        }

        private class Entry : IAccessControlEntry
        {
            public ICredentialSelector Selector { get; }

            public string[] Permissions { get; }

            public Entry (ICredentialSelector selector, string[] groupnames)
            {
                Selector = selector;
                Permissions = groupnames;
            }
        }
    }
}
