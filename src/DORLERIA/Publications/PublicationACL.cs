using System.Collections.Generic;
using System.Linq;

namespace DORLERIA.Publications
{
    /// <summary>
    /// Access control list of a publication: which user holds which permission.
    /// </summary>
    public class PublicationACL
    {
        private readonly List<PublicationACEntry> _entries;

        public IEnumerable<PublicationACEntry> Entries => _entries;

        public PublicationACL()
        {
            _entries = new List<PublicationACEntry>();
        }

        public PublicationACL(IEnumerable<PublicationACEntry> entries)
        {
            _entries = entries.ToList();
        }

        /// <summary>
        /// Adds the entry to this list and returns it.
        /// </summary>
        public PublicationACL WithEntry(string upn, PublicationPermission permission)
        {
            _entries.Add(new PublicationACEntry(upn, permission));
            return this;
        }

        /// <summary>
        /// True if the user holds the permission or a higher one.
        /// </summary>
        public bool IsPermissionGranted(string upn, PublicationPermission permission)
        {
            return _entries.Any(e => e.UPN == upn && e.Permission >= permission);
        }

        /// <summary>
        /// A new list with one entry per user, holding the user's highest permission.
        /// </summary>
        public PublicationACL Normalize()
        {
            return new PublicationACL(_entries
                .GroupBy(e => e.UPN)
                .Select(g => g.OrderByDescending(e => e.Permission).First()));
        }

        /// <summary>
        /// A new normalized list with the entries of both.
        /// </summary>
        public PublicationACL Merge(PublicationACL other)
        {
            return new PublicationACL(_entries.Concat(other?.Entries ?? Enumerable.Empty<PublicationACEntry>())).Normalize();
        }
    }
}
