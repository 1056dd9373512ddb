/*
 * Tracks the participants of a sharing group by user name and works out which of them still need
 * sharing work. Entries are created on demand by Add, Apply and ApplySearchResult, and each call
 * fills in a different part: a security context, sharing-group info or a found cryptogram. Removal
 * only flags an entry, so it stays in the dictionary but drops out of the access control and the
 * cryptogram output. GetCryptogramFiles reuses existing cryptogram containers and builds new ones
 * through a caller factory, resolving missing certificates first. Each read or write of the shared
 * dictionary takes a lock on it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DORLERIA.Changes;
using DORLERIA.Exceptions;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Security.Data;
using Common;
using Security.Context;
namespace DORLERIA.Security.Collections
{
    /// <summary>
    /// A collection of participants in a sharing group. Allow applying sharing group information
    /// and dynamically updating the current participant list.
    /// </summary>
    public class ParticipantCollection : IEnumerable<ICollectionParticipant>
    {
        /// <summary>
        /// Keyed by user name. Entries are never taken out of it, only flagged for deletion, so
        /// keys stay for the life of the collection.
        /// </summary>
        private readonly Dictionary<string, ParticipantEntry> _items;

        /// <summary>
        /// True if we have entered an entry that requires updating the sharing groups.
        /// </summary>
        public bool IsUpdatePending => GetIsUpdatePending();

        /// <summary>
        /// Certificate resolver to use for resolving certificate information.
        /// </summary>
        public ICertificateResolver Resolver { get; }

        public ParticipantCollection(ICertificateResolver resolver)
        {
            Resolver = resolver;
            _items = new Dictionary<string, ParticipantEntry>();
        }

        public string ToDebugString()
        {
            lock (_items)
            {
                // One line per entry: S, C and P mark a present security context, cryptogram and
                // sharing participant, D marks pending deletion, and a blank marks an absent one;
                // e.g. "- (S  D) alice".
                return _items.Select(p => $"- ({(p.Value.Security == null ? " " : "S")}{(p.Value.Cryptogram == null ? " " : "C")}{(p.Value.Participant == null ? " " : "P")}{(p.Value.IsToDelete ? "D" : " ")}) {p.Key}").ToSeparatorList("\n");
            }
        }

        /// <summary>
        /// Enumerates the snapshot list built by GetEntries, so callers can iterate while other
        /// threads change the collection.
        /// </summary>
        public IEnumerator<ICollectionParticipant> GetEnumerator() => GetEntries().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEntries().GetEnumerator();


        public void Add(ISecurityContext participant)
        {
            // Creates the entry if needed and sets its security context; an entry already flagged
            // for deletion is not reactivated.
            var entry = GetEntry(participant.UserName, true).WithSecurity(participant);
        }

        public void AddRange(IEnumerable<ISecurityContext> participants)
        {
            foreach (var c in participants)
                Add(c);
        }

        public void Remove(string keyid)
        {
            lock (_items)
            {
                // Unknown keys are ignored; a known entry is only flagged and stays in the
                // dictionary.
                if (_items.TryGetValue(keyid, out var entry))
                {
                    entry.SetToDelete();
                }
            }
        }

        public void Apply(SharingGroup sgroup, bool replace = true)
        {
            // Collapsing by user name means a group that lists the same user twice keeps only the
            // last listed participant.
            var tobeadded = new Dictionary<string, SharingParticipant>();
            foreach (var p in sgroup.Participants)
            {
                tobeadded[p.UserName] = p;
            }
            lock (_items)
            {
                foreach (var e in tobeadded)
                {
                    GetEntry(e.Key, true).WithParticipant(e.Value);
                }
                // With replace, every existing entry missing from the group is flagged; e.g.
                // entries A and C applied with group A, B leave A updated, B created and C
                // flagged.
                if (replace)
                {
                    // GetEntry with createif false only reads, so the dictionary is not modified
                    // while its keys are enumerated, and its nested lock is reentrant on this
                    // thread.
                    foreach (var k in _items.Keys.Where(k => !tobeadded.ContainsKey(k)))
                    {
                        var e = GetEntry(k, false);
                        e?.SetToDelete();
                    }
                }
            }
        }

        /// <summary>
        /// Construct an access control from the current participant collection.
        /// </summary>
        /// <returns></returns>
        public PublicationACL GetAccessControl()
        {
            PublicationACL pacl;
            IEnumerable<PublicationACEntry> entries;
            lock (_items)
            {
                // Only entries not flagged for deletion are included; the Select is lazy but runs
                // over the snapshot list, so evaluating it after the lock is released still sees a
                // fixed set.
                entries = GetEntries(e => e.IsActive).Select(GetACEntry);
            }
            pacl = new PublicationACL(entries);
            return pacl;
        }

        /// <summary>
        /// Special method used to apply results from a SearchSecuredRepository call
        /// against the repository.
        /// </summary>
        /// <param name="infos"></param>
        internal void ApplySearchResult(IEnumerable<ParticipantCryptogramInfo> infos)
        {
            lock (_items)
            {
                foreach (var it in infos)
                {
                    // Records the found cryptogram and creates entries for users not seen before;
                    // an entry with a cryptogram stops counting as pending unless it is flagged
                    // for deletion.
                    var entry = GetEntry(it.UserName, true).WithCryptogram(it);
                }
            }
        }

        internal async Task<List<Change>> GetCryptogramFiles(System.Func<ISecurityContext, Change> cgfactory)
        {
            var result = new List<Change>();
            // Iterates a snapshot, so the lock is not held across the awaits below.
            foreach (var e in GetEntries(e => e.IsActive))
            {
                // An entry whose cryptogram already has a container reuses that change instead of
                // getting a new one from the factory.
                var existing = e.Cryptogram?.Container;
                if (existing != null)
                {
                    result.Add(existing);
                    continue;
                }
                if (e.Security == null)
                    e.WithSecurity(await LookupCertificate(e.UserName));
                result.Add(cgfactory(e.Security));
            }
            return result;
        }

        ParticipantEntry GetEntry(string username, bool createif)
        {
            ParticipantEntry entry;
            lock (_items)
            {
                // Without createif, an unknown name yields null, which callers must handle.
                if (!_items.TryGetValue(username, out entry) && createif)
                {
                    entry = new ParticipantEntry(username);
                    _items.Add(username, entry);
                }
            }
            return entry;
        }

        IEnumerable<ParticipantEntry> GetEntries(System.Func<ParticipantEntry, bool> filter = null)
        {
            filter = filter ?? (p => true);
            lock (_items)
            {
                return _items.Values.Where(filter).ToList();
            }
        }

        bool GetIsUpdatePending()
        {
            lock (_items)
            {
                // True when any entry is flagged for deletion or has no cryptogram yet, including
                // flagged entries that are otherwise complete.
                return _items.Values.Any(e => e.IsUpdatePending);
            }
        }

        PublicationACEntry GetACEntry(ParticipantEntry entry)
        {
            return new PublicationACEntry(entry.UserName, (PublicationPermission)0);
        }

        private async Task<ISecurityContext> LookupCertificate(string username)
        {
            if (Resolver == null)
            {
                throw new System.NotSupportedException($"E4527-13: certificate resolution was not supported.");
            }
            // The result carries either a security context or an error, and the error is passed on
            // in the exception below.
            var clr = await Resolver.Lookup(username, null);
            if (clr.Security == null)
            {
                throw new CertificateUnresolvedException($"E4527-12: certificate {username.Quote()} was not resolved.", clr.Error);
            }
            return clr.Security;
        }

        /// <summary>
        /// Per-user state held by the collection; its With methods are called both under the lock
        /// and, as in GetCryptogramFiles, without it.
        /// </summary>
        class ParticipantEntry : ICollectionParticipant
        {
            /// <summary>
            /// Get the key identity for this participant.
            /// </summary>
            public string UserName { get; }

            /// <summary>
            /// Get the encryption context for this participant.
            /// May not be defined.
            /// </summary>
            public ISecurityContext Security { get; private set; }

            /// <summary>
            /// Get the most recently received cryptogram information.
            /// May not be defined.
            /// </summary>
            public ParticipantCryptogramInfo Cryptogram { get; private set; }

            /// <summary>
            /// True if this entry is active (that is, it wasn't deleted yet)
            /// </summary>
            public bool IsActive => !IsToDelete;
           
            /// <summary>
            /// True if we are pending deletion.
            /// </summary>
            public bool IsToDelete { get; private set; }

            /// <summary>
            /// True if we are pending an update.
            /// </summary>
            public bool IsUpdatePending => IsToDelete || Cryptogram == null;

            /// <summary>
            /// Get the sharing participant info, if available.
            /// </summary>
            public SharingParticipant Participant { get; private set; }

            public ParticipantEntry(string username)
            {
                UserName = username;
            }

            public ParticipantEntry WithSecurity(ISecurityContext security)
            {
                security = security ?? throw new System.ArgumentNullException(nameof(security));
                if (security != null && security != Security)
                {
                    Security = security;
                }
                return this;
            }

            public ParticipantEntry WithCryptogram(ParticipantCryptogramInfo info)
            {
                Cryptogram = info;
                return this;
            }

            public ParticipantEntry WithParticipant(SharingParticipant value)
            {
                Participant = value;
                return this;
            }

            /// <summary>
            /// Nothing resets this flag, so deletion is one-way for an entry.
            /// </summary>
            public void SetToDelete() => IsToDelete = true;
        }
    }
}
